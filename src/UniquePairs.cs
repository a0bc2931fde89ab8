/*
 * Set of distinct value pairs stored as tuples in a HashSet; AddPair returns false for a pair
 * already held, and enumeration follows the set's order.
 */
using System;
using System.Collections.Generic;

namespace Usuals
{
    public class UniquePairs<T1, T2> : IEnumerable<Tuple<T1, T2>>
    {
        public long Count
        {
            get { return Storage.Count; }
        }
        public bool AddPair(T1 _value1, T2 _value2)
        {
            // Tuples compare by their components, so adding (1, "a") twice stores it once and
            // returns false the second time.
            return Storage.Add(new Tuple<T1,T2>(_value1, _value2));            
        }

        public void Clear()
        {
            Storage.Clear();
        }

        #region Implementation IEnumerable<Tuple<T1,T2>>
        public IEnumerator<Tuple<T1, T2>> GetEnumerator()
        {
            return Storage.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
        
       private HashSet<Tuple<T1,T2>> Storage = new HashSet<Tuple<T1,T2>>();                
    }
}
