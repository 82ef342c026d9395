/*
 * A menu item that also stores a string ID, read and set through the ID property; the rest of the
 * MenuItem behaviour is unchanged.
 */
using System;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// расширенная кнопка в меню. добавлен идентификатор
    /// символьный для связки
    /// </summary>
    public class HandyMenuItem : MenuItem
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        private String id;

        public HandyMenuItem() : base() { }

        public String ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
    }
}
