using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    /// <summary>
    /// Список выборочных контролей формы WSRT
    /// </summary>
    public class WsrtControlList : IEnumerable<WsrtControl>
    {
        private readonly List<WsrtControl> _controls = new List<WsrtControl>();

        /// <summary>
        /// Форма-родитель
        /// </summary>
        [XmlIgnore]
        public WsrtTemplate OwnerTemplate { get; set; }

        /// <summary>
        /// Количество контролей
        /// </summary>
        public int Count
        {
            get { return _controls.Count; }
        }

        /// <summary>
        /// Получить контроль по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Контроль</returns>
        public WsrtControl this[int index] { get { return _controls[index]; } }

        /// <summary>
        /// Получить контроль по идентификатору
        /// </summary>
        [Obsolete("Use GetByCode instead")]
        public WsrtControl this[string id]
        {
            get
            {
                // Any failure, whether a null, non-numeric or overflowing id, is swallowed and
                // reported as not found.
                try
                {
                    return GetById(Int32.Parse(id, CultureInfo.InvariantCulture));
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Получить объект-перечислитель контролей
        /// </summary>
        /// <returns>Перечислитель</returns>
        public IEnumerator<WsrtControl> GetEnumerator()
        {
            return _controls.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _controls.GetEnumerator();
        }

        /// <summary>
        /// Добавить контроль
        /// </summary>
        /// <param name="obj">Контроль</param>
        public void Add(object obj)
        {
            // Objects of any other type are silently ignored; this non-generic signature lets the
            // XML serializer fill the list.
            if (obj is WsrtControl)
                _controls.Add((WsrtControl)obj);
        }

        /// <summary>
        /// Получить контроль по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <returns>Контроль</returns>
        public WsrtControl GetById(int id)
        {
            // Linear scan returning the first match, so with duplicate ids later controls are
            // never found.
            foreach (WsrtControl c in _controls)
                if (c.Id == id)
                    return c;
            return null;
        }

        internal void UpdateInternalLinks(WsrtTemplate wsrtTemplate)
        {
            OwnerTemplate = wsrtTemplate;
            // Pushes the owner down to each control so they all share the list's template.
            foreach (var ctrl in this)
            {
                ctrl.UpdateInternalLinks(wsrtTemplate);
            }
        }
    }
}
