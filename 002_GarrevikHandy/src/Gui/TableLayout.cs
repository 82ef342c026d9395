/*
 * Places controls on a grid whose column and row specifications are read from XML by
 * CreateInstance into initCR. Each entry is a fixed size, PREFERRED or FILL. Controls are
 * registered with AddLayoutComponent together with a Constraints object, whose GetValues gives the
 * first column, first row, last column and last row. LayoutContainer rebuilds cr from scratch for
 * a given container size: it sizes each control to its content, assigns fixed, then preferred,
 * then fill cell sizes, adds the gaps, and finally positions and aligns every control inside its
 * cell span. The Get methods read cr, so they only give results after LayoutContainer has run.
 */
using System;
using System.Collections;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui {
	/// <summary>
	/// Этот класс представляет собой стандартный для Handy Менеджер Компоновки.
	/// Это означает. что визуальные компоненты, содержимые в компоненте типа
	/// Container, например TableLayout будут выравнены по сетке согласно заранеее
	/// определенным правилам. Порядок добавления компонентов в контейнер в целом соответствует
	/// последовательному слева направо и сверху вниз размещению их в сетке.
	/// Контейнер может содержать компоненты в нем содержиммые тоже могут быть контейнерами или иметь Layout
	/// 
	/// После добавления всех компонентов в контейнер с ним можно работать как с обычным Containerом(например см. class Dialog)
	/// 
	/// </summary>
	public class TableLayout {
		/// <summary>
		/// The sentinels are negative so they cannot be mistaken for a real cell size. C and R
		/// index the column and row arrays in cr and initCR, and they are the values of the z
		/// parameters below.
		/// </summary>
		private const int
		// резерв для компонентов не имеющих предпочтительного размера
		FILL = -101,
		// компонента определючего размер ячейки. все ячейки согласно размера этого компонента
		PREFERRED = -100,
		//вспомогательные константы: 
		C = 0,
		R = 1;

		/// <summary>
		/// initCR keeps the parsed specification and is never changed by layout. cr holds the pixel
		/// sizes computed from it on each LayoutContainer call, with the gaps included once the
		/// call has finished.
		/// </summary>
		private int[][]
		// устанавливаемые размеры ячеек 
		cr = new int[2][],
		// начальная установка размера ячеек сетки
		initCR = new int[2][];
		/// <summary>
		/// These defaults, in pixels, are replaced by the scaled VGAP and HGAP values when the XML
		/// supplies them.
		/// </summary>
		private int vgap = 0, hgap = 2;
		/// <summary>
		/// Maps each control to its Constraints, while components keeps the order in which controls
		/// were added.
		/// </summary>
		private Hashtable constraints = new Hashtable();
		private string name;

		//сожержит компоненты добавляемы в контейнер.	
		private ArrayList components = new ArrayList();

		//содержит графический контекст контейнера для определения оптимальных размеров его содержимого.
		private Graphics graphics = null;

		//======================================
		//CONSTRUCTORS
		//======================================
		public TableLayout() {
		}

		//=======================================

		public void AddLayoutComponent(object comp, object constraint) {
			// Rejected at once, because AssignPreferredSizes and Arrange cast every stored
			// constraint to Constraints.
			if (constraint == null) {
				throw new Exception("Constraint is null");
			}
			constraints[comp] = constraint;
			components.Add(comp);
		}

		/// <summary>
		/// Returns the left edge of a column as the sum of the widths before it; for example, cr[C]
		/// = {30, 50, 40} gives GetX(2) = 80.
		/// </summary>
		public int GetX(int colNum) {
			int x = 0;
			int[] colSizes = cr[C];
			for (int i = 0; i < colSizes.Length && i < colNum; i++) {
				x += colSizes[i];
			}
			return x;
		}

		/// <summary>
		/// Both ends of the span are included, so with the same sizes GetWidth(1, 2) = 90.
		/// </summary>
		public int GetWidth(int colBegin, int colEnd) {
			int width = 0;
			int[] colSizes = cr[C];
			for (int i = colBegin; i <= colSizes.Length && i <= colEnd; i++) {
				width += colSizes[i];
			}
			return width;
		}

		public int GetY(int rowNum) {
			int y = 0;
			int[] rowSizes = cr[R];
			for (int i = 0; i < rowSizes.Length && i < rowNum; i++) {
				y += rowSizes[i];
			}
			return y;
		}

		public int GetHeight(int rowBegin, int rowEnd) {
			int height = 0;
			int[] rowSizes = cr[R];
			for (int i = rowBegin; i <= rowSizes.Length && i <= rowEnd; i++) {
				height += rowSizes[i];
			}
			return height;
		}

		/// <summary>
		/// Totals all cell sizes, gaps included after LayoutContainer. A nested layout reports its
		/// size to CalculatePreferredSize through this, and it needs cr to be filled first.
		/// </summary>
		public Size GetOverallSize() {
			Size size = new Size(0, 0);
			for (int x = 0; x < cr[C].Length; x++) {
				size.Width += cr[C][x];
			}
			for (int y = 0; y < cr[R].Length; y++) {
				size.Height += cr[R][y];
			}
			return size;
		}

		//объединяет работу всех  Assign'ов и непосредственно отображение всех элементов в ресайзнутой сетке.
		//метод вызывается при измении размера контейнера.
		public void LayoutContainer(Size size) {
			// The 1x1 bitmap only provides a drawing context for MeasureString while the layout
			// runs.
			Bitmap bitmap = new Bitmap(1, 1);
			graphics = Graphics.FromImage(bitmap);
			cr[C] = new int[initCR[C].Length];
			cr[R] = new int[initCR[R].Length];
			// This is the space left for cell contents after one gap per column or row;
			// AssignFillSize shares it out.
			int width = size.Width - cr[C].Length * hgap;
			int height = size.Height - cr[R].Length * vgap;

			// Controls are measured first because AssignPreferredSizes reads their Size, and fixed
			// and preferred cells must be set before AssignFillSize subtracts them. For example,
			// with width 240, hgap 2, a fixed column of 60, a PREFERRED column whose widest
			// control is 50 and a FILL column: 234 is available, and the columns get 58, 50 and
			// 126. After the gaps are added they are 60, 52 and 128, totalling 240.
			CalculateControlsPreferredSizes();
			AssignAbsoluteSizes(C, hgap);
			AssignAbsoluteSizes(R, vgap);
			AssignPreferredSizes(C);
			AssignPreferredSizes(R);
			AssignFillSize(C, width);
			AssignFillSize(R, height);
			CalculateOffset(C, hgap);
			CalculateOffset(R, vgap);
			Arrange();

			GetOverallSize();



			graphics.Dispose();
			bitmap.Dispose();
			graphics = null;
		}

		private void CalculateControlsPreferredSizes() {
			foreach (Control component in components) {
				Size preferredSize = CalculatePreferredSize(component);
				// Each control is first resized to its content; Arrange may later shrink or
				// stretch it.
				component.Width = preferredSize.Width;
				component.Height = preferredSize.Height;
			}
		}

		public Size CalculatePreferredSize(Control control) {
			// Controls of any other type keep their current size.
			Size result = control.Size;
			if (control is Label || control is HandyLink) {
				result = MeasureString(control.Text, control.Font);
				result.Height += GuiBuilder.FitCoordinate(2);
				result.Width += GuiBuilder.FitCoordinate(4);
			} else if (control is Button) {
				Button button = control as Button;
				result = MeasureString(button.Text, button.Font);
				result.Width += GuiBuilder.FitCoordinate(4);
				result.Height += GuiBuilder.FitCoordinate(4);
			} else if (control is RadioButton) {
				// A radio button with empty text keeps its current size. Otherwise an unscaled 20
				// is added to its text width, and its height is set to a scaled 15.
				if (!control.Text.Equals("")) {
					result = MeasureString(control.Text, control.Font);
					result.Width += 20;
					result.Height = GuiBuilder.FitCoordinate(15);
				}
			} else if (control is HandyButtonBox) {
				// Width comes from a fixed ten-digit sample string, so it does not depend on the
				// box's current content.
				result = MeasureString("1234567890", control.Font);
				result.Height += GuiBuilder.FitCoordinate(2);
				result.Width += GuiBuilder.FitCoordinate(4);
			} else if (control is IContainer) {
				// The nested layout must already have run LayoutContainer, since its cr arrays
				// stay null until then.
				result = ((IContainer)control).getLayout().GetOverallSize();
				result.Height += GuiBuilder.FitCoordinate(2);
			}
			return result;
		}
		/// <summary>
		/// назначает абсолютные (не изменяемые только при загрузке экрана) размеры ячеек сетки,
		/// которые содержат только числовые значения размеров ячеек.
		/// </summary>

		private void AssignAbsoluteSizes(int z, int gap) {
			for (int x = 0; x < initCR[z].Length; x++) {
				int size = initCR[z][x];
				if (size != FILL && size != PREFERRED) {
					// The gap is subtracted here and added back by CalculateOffset, so a fixed
					// cell ends at exactly its specified size: 60 becomes 58, then 60 again.
					cr[z][x] = size - gap;
				}
			}
		}

		private void AssignPreferredSizes(int z) {//z - 0 - столбцы, 1 - строки
			int[] initSizes = initCR[z];
			for (int i = 0; i < initSizes.Length; i++) {
				if (initSizes[i] == PREFERRED) {
					int maxSize = 0;
					bool needStop = false;
					foreach (Control component in components) {
						needStop = false;
						Constraints constraint = (Constraints)constraints[component];

						int[] pos = constraint.GetValues();


						int p1 = pos[z];
						int p2 = pos[z + 2];

						// Only controls whose span includes cell i take part.
						if (p1 <= i && i <= p2) {
							Size compSize = component.Size;
							int size = (z == C ? compSize.Width : compSize.Height);


							//calculate size
							int preferredCount = 0;
							// Fixed cells in the span are subtracted from the control's size, and
							// the PREFERRED cells are counted; a FILL cell anywhere in the span
							// excludes the control. For example, width 100 spanning a fixed 20 and
							// two PREFERRED columns gives (100 - 20) / 2 = 40 for each.
							for (int j = p1; j <= p2; j++) {
								int cellSize = initSizes[j];
								if (cellSize == PREFERRED) {
									preferredCount++;
								} else if (cellSize == FILL) {
									needStop = true;
									break;
								} else {
									// This subtracts the specification value from initSizes, not
									// the gap-reduced size held in cr.
									size -= cellSize;
								}
							}

							if (!needStop) {
								size = size / preferredCount;
								if (maxSize < size) {
									maxSize = size;
								}
							}
						}
					}
					// The largest share among the qualifying controls wins; the cell stays 0 if no
					// control qualifies.
					cr[z][i] = maxSize;
				}

			}
		}

		private void AssignFillSize(int z, int availableSize) {
			// These early returns leave FILL cells at 0 when no space is left.
			if (availableSize <= 0) return;
			int fillCount = 0;
			for (int i = 0; i < initCR[z].Length; i++) {
				if (initCR[z][i] == FILL) {
					fillCount++;
				} else {
					availableSize -= cr[z][i];
				}
			}
			if (availableSize <= 0) return;
			if (fillCount == 0) return;
			// Integer division drops the remainder; for example, 125 shared by two FILL cells
			// gives 62 each.
			int sizePerOne = availableSize / fillCount;

			for (int i = 0; i < initCR[z].Length; i++) {
				if (initCR[z][i] == FILL) {
					cr[z][i] = sizePerOne;
				}
			}
		}

		private void CalculateOffset(int z, int gap) {
			for (int i = 0; i < cr[z].Length; i++) {
				// Every cell gets the gap added, so preferred and fill cells end up one gap larger
				// than their content.
				cr[z][i] = cr[z][i] + gap;
			}
		}

		private void Arrange() {
			foreach (Control component in components) {
				Constraints constraint = (Constraints)constraints[component];
				int[] pos = constraint.GetValues();
				// Half a gap is left on each side of the control, which is why maxWidth is the
				// span minus a full gap.
				int hGap = hgap / 2;
				int vGap = vgap / 2;
				component.Left = GetX(pos[0]) + hGap;


				int maxWidth = GetWidth(pos[0], pos[2]) - hgap;
				// The control is clamped to its span before alignment, so alignment offsets are
				// never negative.
				if (component.Width > maxWidth) {
					component.Width = maxWidth;
				}

				component.Top = GetY(pos[1]) + vGap;
				int maxHeight = GetHeight(pos[1], pos[3]) - vgap;
				if (component.Height > maxHeight) {
					component.Height = maxHeight;
				}

				// Any alignment other than FULL, RIGHT or CENTER leaves the control at the left
				// edge of its span.
				switch (constraint.GetHAlign()) {
					case Constraints.Align.FULL:
						component.Width = maxWidth;
						break;
					case Constraints.Align.RIGHT:
						component.Left += maxWidth - component.Width;
						break;
					case Constraints.Align.CENTER:
						component.Left += (maxWidth - component.Width) / 2;
						break;
					default:
						break;
				}
				// There is no bottom case, so any other value leaves the control at the top of its
				// span.
				switch (constraint.GetVAlign()) {
					case Constraints.Align.FULL:
						component.Height = maxHeight;
						break;
					case Constraints.Align.CENTER:
						component.Top += (maxHeight - component.Height) / 2;
						break;
					default:
						break;
				}
			}
		}

		private Size MeasureString(string text, Font font) {
			Size result;
			try {
				// SizeF.ToSize truncates, so a text 45.7 pixels wide measures as 45 before the
				// padding is added.
				result = graphics.MeasureString(text, font).ToSize();
			} catch (Exception e) {
				throw e;
			}
			return result;
		}

		/// <summary>
		/// создает новый экземпляр компоновщика с параметрами указанными в reader
		/// если из parsera еще никто не читал
		/// reader должен быть открыт и позиционирован
		/// на открывающем теге TABLELAYOUT
		/// </summary>
		///
		/// <param name="reader">XmlReader при создании переданный в метод, должен быть
		/// открыт и позиционирован на тагу "TABLELAYOUT"</param> 
		public static TableLayout CreateInstance(XmlTextReader reader) {
			TableLayout result = new TableLayout();
			// Only the NAME attribute of the opening TABLELAYOUT tag is read here.
			while (reader.MoveToNextAttribute()) {
				if (reader.Name.ToUpper().Equals("NAME")) {
					result.name = reader.Value;
				}
			}
			// Parsing stops at the first end tag it meets, normally the closing TABLELAYOUT tag,
			// so PARAM entries are read in full only when written as empty elements.
			while (reader.Read()) {
				switch (reader.NodeType) {
					case XmlNodeType.Element:
						if (reader.Name.ToUpper().Equals("PARAM")) {
							string strValue = "", strParam = "";
							while (reader.MoveToNextAttribute()) {
								if (reader.Name.ToUpper().Equals("NAME")) {
									strParam = reader.Value.ToUpper();
								} else if (reader.Name.ToUpper().Equals("VALUE")) {
									strValue = reader.Value.ToUpper();
								}
							}
							// Names and values are upper-cased, so <PARAM NAME="cols"
							// VALUE="60,fill"/> is accepted. Unknown names are ignored.
							if (strParam.Equals("COLS")) {
								result.initCR[C] = ReadParams(strValue);
							} else if (strParam.Equals("ROWS")) {
								result.initCR[R] = ReadParams(strValue);
							} else if (strParam.Equals("VGAP")) {
								int vgap = Convert.ToInt32(strValue);
								// Gaps are scaled by FitCoordinate in the same way as numeric cell
								// sizes.
								vgap = GuiBuilder.FitCoordinate(vgap);
								result.vgap = vgap;
							} else if (strParam.Equals("HGAP")) {
								int hgap = Convert.ToInt32(strValue);
								hgap = GuiBuilder.FitCoordinate(hgap);
								result.hgap = hgap;
							}
						}
						break;
					case XmlNodeType.EndElement:
						return result;
				}
			}
			return result;
		}

		/// <param name="vals">строка вида значение, значение, значение...,
		/// где существуют два типы значений: FILL, PREFERRED, цифровое значение.
		/// </param>
		public static int[] ReadParams(string vals) {
			ArrayList result = new ArrayList();
			string token;
			int start = 0;
			int end = 0;
			vals = vals.ToUpper();

			do {
				// Splits on commas, and the loop ends after the last piece, the one with no comma
				// after it.
				end = vals.IndexOf(',', start);
				if (end == -1) {
					token = vals.Substring(start, vals.Length - start);
				} else {
					token = vals.Substring(start, end - start);
					start = end + 1;
				}
				token = token.Trim();
				// Words other than PREFERRED or FILL are skipped, which shortens the array. An
				// empty entry, as in "60,,FILL", has no first character and throws.
				if (char.IsLetter(token[0])) {
					if (token.Equals("PREFERRED")) {
						result.Add(PREFERRED);
					} else if (token.Equals("FILL")) {
						result.Add(FILL);
					}
				} else {
					// Numbers are scaled, so "60, fill" yields {FitCoordinate(60), FILL}.
					int val = Convert.ToInt32(token);
					val = GuiBuilder.FitCoordinate(val);
					result.Add(val);
				}
			} while (end != -1);
			int[] array = new int[result.Count];
			result.CopyTo(array);
			return array;
		}
	}
}
