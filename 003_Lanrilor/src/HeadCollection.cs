/*
 * Holds HeadElement entries from a .NET configuration section, keyed by each element's ID, with
 * typed indexers by position or ID that remove any existing entry before adding the new one.
 */
using System.Configuration;

namespace Lanrilor
{
    public class HeadCollection : ConfigurationElementCollection
    {
        public HeadCollection() { }

        // required
        protected override ConfigurationElement CreateNewElement() { return new HeadElement(); }

        /// <summary>
        /// The ID returned here is the key that the string indexer looks up and removes by.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element) { return ((HeadElement)element).ID; }

        public void Add(HeadElement element)
        {
            BaseAdd(element);
        }

        /// <summary> Sets or retrieves an HeadElement from the collection </summary>
        public new HeadElement this[int index]
        {
            get { return ((HeadElement)BaseGet(index)); }
            set
            {
                // Removing first, then inserting at the same index, keeps the replacement at the
                // old position.
                if (BaseGet(index) != null) { BaseRemoveAt(index); }
                BaseAdd(index, value);
            }
        }

        /// <summary> Sets or retrieves an HeadElement from the collection </summary>
        public new HeadElement this[string id]
        {
            get { return ((HeadElement)BaseGet((object)id)); }
            set
            {
                // The replacement goes through BaseAdd without an index, not back into the removed
                // entry's position.
                if (BaseGet(id) != null) { BaseRemove(id); }
                BaseAdd(value);
            }
        }
    }
}
