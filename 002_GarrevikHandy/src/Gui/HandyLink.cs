/*
 * Draws its text in blue into an off-screen bitmap, underlines it, and copies the bitmap to the
 * screen in one step. Setting Text resizes the control to the measured text, and that measured
 * width becomes the underline length.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Garrevik.Handy.Gui
{
    public class HandyLink : Control
    {
        Bitmap m_bmp;
        Graphics m_graphics;
        SolidBrush m_textBrush;
        Pen m_pen;
        int m_textWidth;

        public HandyLink()
            : base()
        {
            // Stays 0 until Text changes, so before then the underline has no length.
            this.m_textWidth = 0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            CreateMemoryBitmap();
            CreateGdiObjects();

            m_graphics.Clear(Parent.BackColor);

            // The underline sits one pixel above the measured text height, so it falls inside a
            // bitmap whose height is that same measure.
            int height = (int)m_graphics.MeasureString(this.Text, Font).Height;
            height--;
            m_graphics.DrawString(this.Text, Font, m_textBrush, 0, 0);
            m_graphics.DrawLine(m_pen, 0, height, m_textWidth, height);

            e.Graphics.DrawImage(m_bmp, 0, 0);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Measured apart from the bitmap, which cannot be made while the control has no size.
            Size textSize = GuiBuilder.MeasureString(this.Text, Font);
            // Changing Size makes CreateMemoryBitmap build a new bitmap of matching size at the
            // next paint.
            this.Size = textSize;
            this.m_textWidth = textSize.Width;
            base.OnTextChanged(e);
        }

        private void CreateMemoryBitmap()
        {
            // The bitmap and its Graphics are reused as long as the control keeps its size.
            if ((m_bmp == null) || (m_bmp.Width != Width) || (m_bmp.Height != Height))
            {
                if (m_bmp != null)
                {
                    m_graphics.Dispose();
                    m_bmp.Dispose();
                }
                m_bmp = new Bitmap(this.Width, this.Height);
                m_graphics = Graphics.FromImage(m_bmp);
            }
        }

        private void CreateGdiObjects()
        {
            if (m_textBrush == null)
            {
                m_textBrush = new SolidBrush(Color.Blue);
            }
            if (m_pen == null)
            {
                m_pen = new Pen(Color.Blue);
            }
        }
    }
}
