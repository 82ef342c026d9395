/*
 * A modal form for picking a file or browsing to a directory, starting from the directory of the
 * running assembly. RefreshList fills a MultiLineListBox with one hashtable per row, keyed by the
 * column IDs ICON, NAME and SIZE plus FILE_SYSTEM_INFO, and a click on a row either enters that
 * directory or picks the file and closes with OK. Filters added through AddFilter set the mask
 * used for files and trigger a relist when chosen. In DIRECTORIES mode no files are listed, so
 * SelectedDirectoryInfo holds the last directory entered.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Microsoft.WindowsCE.Forms;
using System.Reflection;

namespace Garrevik.Handy.Gui
{
	public enum HandyFileChooserMode {FILES, DIRECTORIES}
	/// <summary>
	/// Модальная форма для выбора файла и каталога
	/// <b>Example:</b>
	/// <code>
	/// HandyFileChooser fileChooser = new HandyFileChooser();
	/// String fulFilename = "";
	/// fileChooser.AddFilter("All files (*.*)", "*.*");
	/// fileChooser.AddFilter(".NET C# files (*.cs)", "*.cs");			
	/// fileChooser.ShowDialog();
	/// fulFilename = fileChooser.SelectedFileInfo.FullName;
	/// MessageBox.Show("Selected file " + fulFilename);
	/// </code>
	/// </summary>	
	public class HandyFileChooser : Form 
	{
		/// <summary>
		/// Класс-контейнер для имени и маски
		/// </summary>
		private class Filter
		{
			private string name;
			private string mask;
			public Filter(string name, string mask)
			{
				this.name = name;
				this.mask = mask;				
			}
			public string Name
			{
				get
				{
					return name;
				}
			}
			public string Mask
			{
				get
				{
					return mask;
				}
			}
			override public string ToString()
			{
				return name;
			}
		}

		/// <summary>
		/// The mode is only read when the list is rebuilt, so setting it after construction takes
		/// effect on the next navigation or filter change.
		/// </summary>
		public HandyFileChooserMode Mode
		{
			set
			{
				mode = value;
			}
		}

		/// <summary>
		/// The assembly CodeBase is a URI; LocalPath turns it into a file path whose directory is
		/// the start folder.
		/// </summary>
		private static String APPLICATION_PATH = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
		private MultiLineListBox lvFiles;
		private Label pathLabel;
		private ComboBox filtersComboBox;
		private InputPanel inputPanel;
		/// <summary>
		/// Null until a file row is clicked, and reset to null whenever the user enters a
		/// directory.
		/// </summary>
		private FileInfo m_filename = null;
		private string fileMask = "*.*";
		private DirectoryInfo m_path = new DirectoryInfo(APPLICATION_PATH);
		private HandyFileChooserMode mode = HandyFileChooserMode.FILES;
		/// <summary>
		/// Guards against a second click being handled while a previous one is still navigating or
		/// closing.
		/// </summary>
		private bool processing = false;

		public HandyFileChooser():this(HandyFileChooserMode.FILES)
		{
			
		}

		public HandyFileChooser(HandyFileChooserMode mode)
		{				
			// Set before InitializeComponent because it ends with RefreshList, which reads mode.
			this.mode = mode;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			inputPanel = new InputPanel();
			inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
			Menu = new MainMenu();
			this.BackColor = HandyThemeConstants.COLOR_BACKGROUND;							
			// Список для отображения файлов и папок
			lvFiles = new MultiLineListBox();
			lvFiles.Font = HandyThemeConstants.FILE_CHOOSER_FONT;
			lvFiles.TransparentColor = Color.Pink;			
			MultiLineListBox.Column cIcon = new MultiLineListBox.Column(GuiBuilder.FitCoordinate(20));
			cIcon.ID = "ICON";
			cIcon.Type = "IMAGE";

			MultiLineListBox.Column cName = new MultiLineListBox.Column(MultiLineListBox.Column.ColumnFormat.Fill);
			cName.ID = "NAME";
			cName.HorizontalAlign = MultiLineListBox.Column.Align.Left;

			MultiLineListBox.Column cSize = new MultiLineListBox.Column(MultiLineListBox.Column.ColumnFormat.Last);
			cSize.ID = "SIZE";
			cSize.HorizontalAlign = MultiLineListBox.Column.Align.Right;
			lvFiles.AddColumn(cIcon);
			lvFiles.AddColumn(cName);
			lvFiles.AddColumn(cSize);			
			lvFiles.Click += new System.EventHandler(lvFiles_ItemActivate);

			ControlBox = true;
			MaximizeBox = false;
			MinimizeBox = false;

			pathLabel = new Label();			
			Size textFieldSize = HandyThemeConstants.DEFAULT_TEXTFIELD_SIZE; 			
			int pathLabelHeight = textFieldSize.Height;
			pathLabel.Width = this.Width;
			pathLabel.Height = pathLabelHeight ;
			pathLabel.ForeColor = SystemColors.ControlDark;			
			pathLabel.Parent = this;			
			
			Label lblFilters = new Label();
			//label
			String txtFilters = "Фильтр"; 
			//ближе к краю экрана
			int yAdd = GuiBuilder.FitCoordinate(1); 
			Size lblSize = GuiBuilder.FitSize(new Size(43,14)); 
			lblFilters.TextAlign = ContentAlignment.TopRight;
			lblFilters.Text = txtFilters;
			lblFilters.Width = lblSize.Width + yAdd;            		            
			
			//combobox
			filtersComboBox = new ComboBox();
			int filterComboBoxHeight = filtersComboBox.Height + 2 * yAdd;
			//keep equal heights
			lblFilters.Height = filterComboBoxHeight;
			//fit to bottom
			int comboboxTop = ClientSize.Height - filterComboBoxHeight;
			//order is important 
			filtersComboBox.Width = this.Width - lblFilters.Width - 2 * yAdd;			
			filtersComboBox.Height = filterComboBoxHeight;
			filtersComboBox.Left = lblFilters.Width + yAdd;
			filtersComboBox.Top = comboboxTop;
			filtersComboBox.Parent = this;
			filtersComboBox.SelectedValueChanged += new EventHandler(processFilterChanged);
			
			lblFilters.Top = comboboxTop;
			lblFilters.Parent = this;

			int listFileTop = pathLabelHeight;
			lvFiles.Left = 0;
			lvFiles.Width = this.Width;
			lvFiles.Top = listFileTop;
			lvFiles.Height = ClientSize.Height - (pathLabelHeight + filterComboBoxHeight + yAdd);
			lvFiles.Parent = this;			
			RefreshList();
		}
		private void inputPanel_EnabledChanged(object sender, EventArgs eArg)
		{
			int listFileHeight = ClientSize.Height;
			if (inputPanel.Enabled)
			{
				listFileHeight -= inputPanel.Bounds.Height;
			}			
			else 
			{
				listFileHeight = ClientSize.Height;
			}
		}
		/// <summary>
		/// Рефреш для текущего пути
		/// </summary>
		internal void RefreshList()
		{
			RefreshList(m_path);
		}
		internal void RefreshList(DirectoryInfo directoryInfo)
		{
			pathLabel.Text = directoryInfo.FullName;			
			Cursor.Current = Cursors.WaitCursor;			
			lvFiles.BeginUpdate();
			lvFiles.Clear();
			// A ".." row is added for every directory except a root, pointing at the parent.
			DirectoryInfo parent = directoryInfo.Parent;
			if(parent != null)
			{
				Hashtable item = new Hashtable();
				item["NAME"] = "..";                
				item["ICON"] = "folder";                 
				item["SIZE"] = " ";				
				item["FILE_SYSTEM_INFO"] = parent;
				lvFiles.AddItem(item);
			}
			foreach(DirectoryInfo dir in directoryInfo.GetDirectories())
			{
				Hashtable item = new Hashtable();
				item["NAME"] = dir.Name;                
				item["ICON"] = "folder";                 
				item["SIZE"] = " ";				
				item["FILE_SYSTEM_INFO"] = dir;					
				lvFiles.AddItem(item);
			}
			if(mode == HandyFileChooserMode.FILES)
			{
				foreach(FileInfo file in directoryInfo.GetFiles(fileMask))
				{
					long fileSize = file.Length;
					String sFileSize;
					// E.g. 512 bytes gives "512b", 1536 gives 1.5 shown as "1.50k", and 3145728
					// gives "3.00M".
					if(fileSize < 1024)
					{
						sFileSize = fileSize + "b";
					}
					else if(fileSize >= 1024 && fileSize < 1048576)
					{
						double databyte = (double)fileSize/1024;						
						sFileSize = databyte.ToString("#.00") + "k";
					}
					else
					{
						double databyte = (double)fileSize/1048576;
						sFileSize = databyte.ToString("#.00") + "M";
					}
					Hashtable item = new Hashtable();
					item["NAME"] = file.Name;
					item["ICON"] = "file";
					item["SIZE"] = sFileSize;
					item["FILE_SYSTEM_INFO"] = file;						
					lvFiles.AddItem(item);
				}
			}
			// The first row is preselected whenever the list is not empty.
			if(lvFiles.Count() != 0) 
			{
				lvFiles.SelectedIndex = 0;
			}
			lvFiles.EndUpdate();
			lvFiles.Invalidate();
			Cursor.Current = Cursors.Default;
		}
		private void lvFiles_ItemActivate(Object sender, EventArgs e)
		{			
			try
			{
				if(processing) 
				{
					return;
				}
				processing = true;
				if(lvFiles.SelectedIndex != -1)
				{
					//cast
					Hashtable item = (Hashtable)lvFiles.SelectedValue();
					FileSystemInfo fileInfo = (FileSystemInfo)item["FILE_SYSTEM_INFO"];
					if(fileInfo is DirectoryInfo)
					{
						// m_path is updated first so that a later filter change relists this
						// directory.
						m_path = (DirectoryInfo)fileInfo;
						RefreshList((DirectoryInfo)fileInfo);										
						m_filename = null;
					}
					else if(fileInfo is FileInfo)
					{										
						m_filename = fileInfo as FileInfo;
						// Setting OK before Close lets the caller check the result and then read
						// SelectedFileInfo.
						DialogResult = DialogResult.OK;
						Close();
					}
				}		
			}		
			finally
			{
				processing  = false;
			}
		}
		private void processFilterChanged(Object source, EventArgs args)
		{
			// A cleared selection (-1) keeps the previous mask.
			if(filtersComboBox.SelectedIndex != -1)
			{					
				Filter filter = (Filter)filtersComboBox.SelectedItem;			
				fileMask = filter.Mask;					
				RefreshList();
			}
		}
		public void AddFilter(String displayName, String mask)
		{
			filtersComboBox.Items.Add(new Filter(displayName, mask));
		}

		public void RemoveFilterAt(int index)
		{
			filtersComboBox.Items.RemoveAt(index);			
		}

		public void SelectFilterAt(int index)
		{
			filtersComboBox.SelectedIndex = index;		
		}
		public FileInfo SelectedFileInfo
		{			
			get
			{
				return m_filename;
			}
		}
		public DirectoryInfo SelectedDirectoryInfo
		{
			get
			{
				return m_path;
			}
		}
		/// <summary>
		/// A default all-files filter is added only when the caller added none.
		/// </summary>
		public void ShowDialog()
		{									
			if(filtersComboBox.Items.Count == 0)
			{
				AddFilter("All files (*.*)", "*.*");
			}			
			base.ShowDialog();
		}		
	}
}
