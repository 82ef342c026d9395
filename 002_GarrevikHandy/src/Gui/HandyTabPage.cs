using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui {
	public class HandyTabPage : TabPage, IContainer {
		public HandyTabPage() {
			BackColor = HandyThemeConstants.COLOR_BACKGROUND;
			
			// Create a vertical scroll bar and add it to the control.
			vs = new VScrollBar();
			vs.Parent = this;
			vs.ValueChanged += scrollbar_ValueChanged;
			vs.Minimum = 0;
			vs.Visible = false;
			
			contents = new Panel();
			contents.Parent = this;
		}
		
		private String id;
		private TableLayout layout;
		private Panel contents;

		private VScrollBar vs;
		
		private bool enableVScrolling = false;

		public bool EnableVScrolling {
			set {
				enableVScrolling  = value;
			}

			get {
				return enableVScrolling;
			}
		}

		public String ID {
				 get {
					return id;
				 }

				 set {
					id = value;
				 }
		} 

		/**
		 * Supports vertical scrolling.
		 */
		private void scrollbar_ValueChanged(Object o, EventArgs e) {
			// Move the contents when the scroll bar value changes
			if (o == vs) {
				contents.Top = -vs.Value;
			}
		}

		protected override void OnResize(EventArgs e) {        
			// Position the vertical scroll bar.
			vs.Bounds = new Rectangle(ClientSize.Width - vs.Size.Width, 0, vs.Size.Width, ClientSize.Height);

			// Calculate the scroll bar LargeChange property using
			// the height of the form.
			if (ClientSize.Height >= 0) {
				vs.LargeChange = ClientSize.Height;
			}
			
			// Show the vertical scroll bar only if vertical scrolling is enabled
			vs.Visible = enableVScrolling;
		}

		protected void UpdateSize() {
			if (!enableVScrolling) {
				contents.Height = ClientSize.Height;
			}

			contents.Width = ClientSize.Width;

			if (enableVScrolling) {
				contents.Width -= vs.Width;
			}
		}

		public void setLayout(TableLayout layout) {
			this.layout = layout;
		}
		
		public void doLayout() {
			if(layout == null) return;
			UpdateSize();
			layout.LayoutContainer(contents.Size);
			vs.Maximum = contents.Height = layout.GetOverallSize().Height;
		}
		
		public void Add(Control comp, Object constraints) {
			comp.Parent = contents;
			if(layout != null) {
				layout.AddLayoutComponent(comp, constraints);
			}	
		}
		
		public TableLayout getLayout(){
			return layout;
		}
	}
}
