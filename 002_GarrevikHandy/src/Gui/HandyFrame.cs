/*
 * Keeps one shared registry of screens keyed by their ID and a stack of screen names in display
 * order, where the last name is the current screen. selectForm makes a screen visible and pushes
 * its name unless it is already on top. A form raises FormClosed with its name, and
 * closeCurrentForm then removes that name and shows the new top again only if the closed screen
 * was the visible one. show pumps messages until the stack is empty, so screens must be added and
 * one selected before show is called. The class also builds, on first use, the image lists that
 * every HandyListView shares.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Garrevik.Handy.Gui
{
    /// <summary>
    /// Контейнер экранов.
    /// Отвечает за связывание экранов и обработку сообщений
    /// о жизненном цикле экранов. Умеет показывать на экране 
    /// ранее созданные экраны.
    /// </summary>
    public class HandyFrame
    {
        /// <summary>
        /// Created when the type loads; the private constructor keeps other code from making a
        /// second container, so every caller works through getInstance.
        /// </summary>
        private static HandyFrame instance = new HandyFrame();
        /// <summary>
        /// Maps a screen's ID string to its HandyForm; stack below holds screen names, and its last
        /// element is the screen being shown.
        /// </summary>
        private Hashtable formSet = new Hashtable();
        private ArrayList stack = new ArrayList();

        private HandyFrame() : base() {} 

        /// <summary>
        /// Возвращает экземпляр контейнера. Методы вызываются от
        /// имени этого экземпляра. Таким образом существует только
        /// один такой контейнер с экранами в пределах видимости
        /// программы
        /// </summary>
        public static HandyFrame getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Связка экранов идентификаторами задаёт возможность
        /// управлять ими, используя только символьные имена
        /// </summary>
        public void addForm(HandyForm form)
        {
            // A second form with the same ID replaces the earlier entry; the handler below is
            // attached on every call, so adding one form twice subscribes it twice.
            this.formSet[form.ID] = form;
            form.MinimizeBox = false;
            // closeCurrentForm casts the event's sender argument to a string, so forms must raise
            // FormClosed with their name.
            form.FormClosed += new FormClose(this.closeCurrentForm);
        }

        /// <summary>
        /// Отображает на передний план экран с символьным
        /// именем в параметре. При этом текущий стэк экранов
        /// для правильного обновления и постраничной переноски.
        /// </summary>
        public void selectForm(String formName)
        {
            // An unknown name gives null here, and setting Visible on the next line then throws
            // NullReferenceException.
            HandyForm form = (HandyForm)this.formSet[formName];
            form.Visible = true;
            // Prevents pushing the same name twice in a row: selecting "A" while the stack is
            // ["A"] leaves ["A"], but selecting it while the stack is ["A","B"] gives
            // ["A","B","A"].
            if (this.getCurrentForm() == form)
            {
                return; // это не неправильно - просто обновились, перерисавывая
            }
            this.stack.Add(formName);
        }

        /// <summary>
        /// Отображает на передний план экран полученный в
        /// параметре. Этот метод перегрузка предыдущего с
        /// использованием символьных имен.
        /// </summary>
        public void selectForm(HandyForm form)
        {
            // Linear search for the key whose value equals the form; if none matches, formKey
            // stays null and the lookup in selectForm(string) rejects the null key with
            // ArgumentNullException.
            IDictionaryEnumerator iter = this.formSet.GetEnumerator();
            string formKey = null;
            while (iter.MoveNext())
            {
                if (form.Equals(iter.Value))
                {
                    formKey = (string)iter.Key;
                }
            }
            this.selectForm(formKey);
        }

        /// <summary>
        /// Метод описывает взаимодействие формы с контейнером
        /// и реализует ветвление в зависимости от результата,
        /// полученного формой.
        /// </summary>
        private void closeCurrentForm(Object sender)
        {
            String formName = (String)sender;
            // The top name is read before removal so the code can tell whether the closed form was
            // the one on screen; this indexing throws if the stack is already empty.
            String visibleFormName = (String)this.stack[this.stack.Count - 1];
            // The last occurrence is dropped. With stack ["A","B"], closing "B" leaves ["A"] and
            // shows A again; closing "A" leaves ["B"] and shows nothing new, since B is already
            // visible; with ["A","B","A"], closing the top "A" leaves ["A","B"] and shows B.
            int index = this.stack.LastIndexOf(formName);
            if (index >= 0)
                this.stack.RemoveAt(index);
            if (this.stack.Count == 0)
            {
                // An empty stack means the last screen has closed, which also ends the loop in
                // show.
                return;
            }
            if (formName == visibleFormName)
            {
                HandyForm form = this.getCurrentForm();
                form.Visible = true;
            }
        }

        /// <summary>
        /// возвращает текущий экран, который отображается
        /// пользователю, не дожидаясь его завершения
        /// </summary>
        public HandyForm getCurrentForm()
        {
            if (stack.Count == 0)
            {
                return null;
            }
            // The top name is looked up in formSet; a name whose form reset has since removed
            // yields null.
            return (HandyForm)this.formSet[this.stack[this.stack.Count - 1]];
        }

        /// <summary>
        /// возвращает ссылку на указанный экран - доступ по ID
        /// </summary>
        public HandyForm getForm(String formName)
        {
            return (HandyForm)this.formSet[formName];
        }

        /// <summary>
        /// Обрабатывает сообщения системы, пока в стеке
        /// остаются открытые экраны. Смены экранов
        /// происходят инициативно самими формами.
        /// </summary>
        public void show()
        {
            // do-while runs DoEvents at least once even with an empty stack, then keeps pumping
            // without pause while any screen remains on the stack.
            do
            {
                Application.DoEvents();
            } while (stack.Count > 0);
        }

        /// <summary>
        /// Disposes every registered form and empties the registry, but leaves the stack of names
        /// as it is.
        /// </summary>
        public void close()
        {
            foreach (HandyForm form in this.formSet.Values)
            {
                form.Dispose();
            }
            this.formSet.Clear();
        }

        public void reset()
        {
            // The keys are copied to an array first because removing entries from a Hashtable
            // while enumerating its Keys would invalidate the enumerator.
            ICollection keys = this.formSet.Keys;
            string[] keyArray = new String[keys.Count];
            keys.CopyTo(keyArray, 0);

            for(int i = 0; i < keyArray.Length; i++)
            {
                string key = keyArray[i];
                HandyForm form = (HandyForm)this.formSet[key];
                // Only forms whose Disposable flag is true are disposed and unregistered; the rest
                // stay available to getForm and selectForm.
                if (form.Disposable)
                {
                    form.Dispose();
                    this.formSet.Remove(key);
                }
            }
        }

        public void setTitle(String title)
        {
            // Throws NullReferenceException when no screen is on the stack.
            this.getCurrentForm().Text = title;
        }

        /// <summary>
        /// Built on first access and then shared by every HandyListView, so images added by any
        /// list accumulate here.
        /// </summary>
        private ImageList largeImageList;
        public ImageList LargeImageList
        {
            get
            {
                if (largeImageList == null)
                {
                    largeImageList = new ImageList();
                    Size imgSize = new Size(32, 32);

                    // The 32 by 32 base size passes through GuiBuilder.FitSize before being set;
                    // the small list below does the same with 16 by 16, and both lists later
                    // receive the same bitmaps.
                    largeImageList.ImageSize = GuiBuilder.FitSize(imgSize);
                }
                return largeImageList;
            }
        }

        private ImageList smallImageList;
        public ImageList SmallImageList
        {
            get
            {
                if (smallImageList == null)
                {
                    smallImageList = new ImageList();
                    Size imgSize = new Size(16, 16);
                    smallImageList.ImageSize = GuiBuilder.FitSize(imgSize);
                }
                return smallImageList;
            }
        }

    }
}
