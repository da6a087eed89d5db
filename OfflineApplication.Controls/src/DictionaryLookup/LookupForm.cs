using System.Windows.Forms;

namespace DictionaryLookup
{
    public class LookupForm : Form
    {

        /// <summary>
        /// Вызов LookUp
        /// </summary>
        public object LookUp()
        {
            return LookUp(null);
        }

        /// <summary>
        /// Вызов LookUp
        /// </summary>
        /// <param name="id">Идентификатор, который надо найти</param>
        public object LookUp(object id)
        {
            // InitForm runs before ShowDialog, so a subclass has its rows loaded and the row for
            // id focused before the dialog appears.
            InitForm(id);
            if (ShowDialog() == DialogResult.OK)
            {
                // Any dialog result other than OK, including closing the window, gives null.
                // GetResult may also return null.
                return GetResult();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Для унаследованных классов: возвращает результат выбора.
        /// </summary>
        protected virtual object GetResult()
        {
            return null;
        }

        /// <summary>
        /// для унаследованных : загружает данные в таблицу, при этом обеспечивает 
        /// захват фокуса правильной строкой.
        /// </summary>
        protected virtual void InitForm(object id)
        {
        }
    }
}
