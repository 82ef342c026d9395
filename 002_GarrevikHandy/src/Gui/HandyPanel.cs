/*
 * A panel whose added controls go onto an inner contents panel, with a vertical scrollbar on the
 * right edge; moving the bar shifts contents up by the bar's value. A TableLayout given to
 * setLayout places the controls that Add passes to it. doLayout sizes contents, runs the layout
 * and sets the scroll maximum to the layout's overall height. setLayout must come before Add, or
 * controls are never registered with the layout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// расширенный служебный контрол Panel. внутри размещена
    /// панель содержимого, на которой и располагаются контролы.
    /// методы позволяют получить доступ к внутренней панели для
    /// добаления новых контролов. реализуется также вертикальная
    /// прокрутка.
    /// </summary>
    public class HandyPanel : Panel, Garrevik.Handy.IContainer
    {
        private String name, desc;
        private TableLayout layout;
        private VScrollBar vs;
        private Panel contents;

        /// <summary>
        /// Read only by OnResize and UpdateSize, so a change shows at the next resize or doLayout.
        /// </summary>
        private bool enableVScrolling = false;

        public HandyPanel()
            : base()
        {
            // Both the scrollbar and the contents panel are children of this panel. Contents and
            // its own colour come first: this panel's BackColor is read from it, and a child
            // without its own colour would read it back from this panel, endlessly.
            contents = new Panel();
            contents.BackColor = HandyThemeConstants.COLOR_BACKGROUND;
            vs = new VScrollBar();
            vs.Parent = this;
            vs.ValueChanged += new EventHandler(scrollbar_ValueChanged);
            vs.Minimum = 0;
            vs.Visible = false;

            contents.Parent = this;
        }

        /// <summary>
        /// The colour is redirected to the contents panel, which covers the visible area, so the
        /// outer panel's own BackColor is never set through this property.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return this.contents.BackColor;
            }
            set
            {
                this.contents.BackColor = value;
            }
        }

        public bool EnableVScrolling
        {
            get
            {
                return this.enableVScrolling;
            }
            set
            {
                this.enableVScrolling = value;
            }
        }

        public String Caption
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Description
        {
            get
            {
                return desc;
            }
            set
            {
                desc = value;
            }
        }

        private void scrollbar_ValueChanged(Object o, EventArgs e)
        {
           if (o == this.vs)
            {
                // A negative Top scrolls the contents: a value of 40 places contents 40 pixels
                // above the panel's top edge.
                this.contents.Top = -this.vs.Value;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            // The bar spans the full client height along the right edge.
            vs.Bounds = new Rectangle(ClientSize.Width - vs.Size.Width, 0, vs.Size.Width, ClientSize.Height);
            if (ClientSize.Height >= 0)
            {
                // LargeChange equals the visible height, so clicking the track scrolls one screen
                // at a time.
                vs.LargeChange = ClientSize.Height;
            }
            vs.Visible = this.enableVScrolling;
        }

        protected void UpdateSize()
        {
            if (!this.enableVScrolling)
            {
                // Without scrolling, contents fills the visible height; with scrolling, its height
                // is left for doLayout to set.
                contents.Height = ClientSize.Height;
            }
            contents.Width = ClientSize.Width;
            if (this.enableVScrolling)
            {
                // Narrows contents by the bar width so that laid-out controls do not sit under the
                // scrollbar.
                contents.Width -= this.vs.Width;
            }
        }

        public void setLayout(TableLayout layout)
        {
            this.layout = layout;
        }

        public void doLayout()
        {
            if (this.layout == null)
            {
                return;
            }
            UpdateSize();
            // The layout works in the contents size, and its overall height becomes the scroll
            // maximum. With an overall height of 500 and a client height of 300, Maximum is 500
            // and LargeChange 300, so the highest value the user can reach is 500 - 300 + 1 = 201.
            this.layout.LayoutContainer(contents.Size);
            vs.Maximum = this.layout.GetOverallSize().Height;
            contents.Height = Math.Max(ClientSize.Height, vs.Maximum);
        }

        /// <summary>
        /// добавить новый контрол в панель
        /// он становится её потомком
        /// </summary>
        public void Add(Control comp, Object constraints)
        {
            comp.Parent = contents;
            // Without a layout, the control becomes a child of contents but keeps whatever
            // position it already had.
            if (this.layout != null)
            {
                this.layout.AddLayoutComponent(comp, constraints);
            }
        }

        /// <summary>
        /// возвращает макет боковины этой панели, контролирует
        /// согласованное размещение элементов на ней
        /// </summary>
        public TableLayout getLayout()
        {
            return this.layout;
        }
    }
}
