// Stand-in for the Microsoft Scripting Runtime (scrrun.dll) Dictionary, a COM class that does not
// run here. Only the members SolvoFen calls: Add, Count, Items and Keys in insertion order.
using System;
using System.Collections.Generic;

namespace Scripting
{
    public class Dictionary
    {
        private readonly List<object> _keys = new List<object>();
        private readonly List<object> _items = new List<object>();

        public int Count
        {
            get { return _keys.Count; }
        }

        /// <summary>
        /// A key that is already there throws, as the COM dictionary does.
        /// </summary>
        public void Add(ref object Key, ref object Item)
        {
            if (_keys.Contains(Key))
            {
                throw new ArgumentException("This key is already associated with an element of this collection");
            }
            _keys.Add(Key);
            _items.Add(Item);
        }

        public object Items()
        {
            return _items.ToArray();
        }

        public object Keys()
        {
            return _keys.ToArray();
        }
    }
}
