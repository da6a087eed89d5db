/*
 * Holds a section's rows in the order they were added and looks them up by their numeric code.
 * UpdateInternalLinks passes the owning section down to every row, which is what makes each row's
 * owner-based lookups work.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    public class WsrtSectionRowList : IEnumerable<WsrtSectionRow>
    {
        public WsrtTemplate OwnerTemplate {
            get { return OwnerSection.OwnerTemplate; }
        }

        public WsrtSection OwnerSection { get; set; }

        private readonly List<WsrtSectionRow> _items = new List<WsrtSectionRow>();

        [XmlIgnore]
        public int Count { get { return _items.Count; } }

        [XmlIgnore]
        public WsrtSectionRow this[int index]
        {
            get { return _items[index]; }
        }

        public IEnumerator<WsrtSectionRow> GetEnumerator() { return _items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }

        /// <summary>
        /// Accepts object so that XmlSerializer can fill this collection through its Add method;
        /// anything that is not a row is silently ignored.
        /// </summary>
        public void Add(object obj)
        {
            var row = obj as WsrtSectionRow;
            if(row != null)
                _items.Add(row);
        }

        //Check this Row list for WsrtSectionRow with code=code value.
        public bool ContainsCode(int code)
        {
            // A row whose code attribute was missing or non-numeric has a null Code and never
            // matches.
            foreach(var row in _items)
            {
                if(row.Code == (int?)code)
                    return true;
            }

            return false;
        }

        //Get this Row list WsrtSectionRow for code=code value.
        public WsrtSectionRow GetByCode(int code)
        {
            // When several rows share a code, the first one added is returned.
            foreach(var row in _items)
            {
                if(row.Code == (int?)code)
                    return row;
            }

            return null;
        }

        internal void UpdateInternalLinks(WsrtSection owner)
        {
            OwnerSection = owner;

            foreach(var row in _items)
            {
                row.UpdateInternalLinks(owner);
            }
        }
    }
}
