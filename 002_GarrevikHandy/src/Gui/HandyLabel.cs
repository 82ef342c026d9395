using System;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// Расширенный контрол Label. Возможно абсолютное позиционирование текста
    /// в пределах размещения элемента. Текст решен как изображение и не обрезается
    /// штатным механизмом CF.NET по длине контрола
    /// </summary>
    public class HandyLabel : Control
    {
        Bitmap m_bmp;
        Graphics m_graphics;
        SolidBrush m_backColor;
        SolidBrush m_textColor;

        public HandyLabel()
            : base()
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            CreateMemoryBitmap();
            CreateGdiObjects();

            m_graphics.Clear(BackColor);
            m_graphics.DrawString(GetInscribedStr(m_graphics, Font, Text, Width), Font, m_textColor, 0, 2);

            e.Graphics.DrawImage(m_bmp, 0, 0);
        }

        /// <summary>
        /// Метод вписывает строку в ограниченную область
        /// </summary>
        /// <param name="graphics">графика для построения</param>
        /// <param name="font">шрифт</param>
        /// <param name="text">извлекаемый текст</param>
        /// <param name="width">тот размер, в который необходимо вписать текст</param>
        /// <returns></returns>
        public static string GetInscribedStr(Graphics graphics, Font font, string text, int width)
        {
            Size textSize = graphics.MeasureString(text, font).ToSize();
            if (textSize.Width < width)
            {
                return text;
            }
            Size dotsSize = graphics.MeasureString("...", font).ToSize();
            string stringWork = text;
            Size workSize;
            // Определяем длину выводимой строки начинаем от максимальной.
            int length = text.Length;
            int oldLength = length;
            while (true)
            {
                workSize = graphics.MeasureString(stringWork.Substring(0, length), font).ToSize();
                if (workSize.Width + dotsSize.Width > width)
                {
                    if (length == 0)
                    {
                        break;
                    }
                    oldLength = length;
                    // резко отнимаем половину дельты
                    length = length / 2;
                    continue;
                }
                if (workSize.Width + dotsSize.Width >= width - 2 * dotsSize.Width || oldLength - length < 2)
                {
                    break;
                }
                // плавно дорабатываем
                length += (oldLength - length) / 2;
            }
            // возвращаем урезанную строку и 3 "."
            return stringWork.Substring(0, length) + "...";
        }

        private void CreateMemoryBitmap()
        {
            if ((m_bmp == null) || (m_bmp.Width != Width) || (m_bmp.Height != Height))
            {
#if DEBUG
                System.Console.WriteLine("Создание графического контекста для рисования по новой.");
#endif
                if (m_bmp != null)
                {
                    m_graphics.Dispose();
                    m_bmp.Dispose();
                }
                m_bmp = new Bitmap(this.Width, this.Height);
                m_graphics = Graphics.FromImage(m_bmp);
            }
#if DEBUG
            else
            {
                System.Console.WriteLine("Использование графического контекста по прежнему.");
            }
#endif
        }

        protected virtual void CreateGdiObjects()
        {
            if (m_backColor == null)
            {
                m_backColor = new SolidBrush(Parent.BackColor);
            }
            if (m_textColor == null)
            {
                m_textColor = new SolidBrush(this.ForeColor);
            }
        }
    }
}
