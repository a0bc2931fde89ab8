using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Usuals
{    
 /// <summary>
 /// A custom implementation of a dictionary where the value stored is a set of items.  
 /// </summary>           
 [Serializable()]
 public class MultiValueDictionary<TKey, TValue> : Dictionary<TKey, HashSet<TValue>>
 {        
     public MultiValueDictionary()
         : base()
     {
             
     }

     protected MultiValueDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
     {
         
     }

     /// <summary>
     /// Adds a value to the item of the specified key in the dictionary.  The item is created
     /// if it doesn't exist.  
     /// <b>Note</b> that the _value doesn't have to be unique. New item won't be created, but value will be appended
     /// into the already existing item.
     /// </summary>
     public void Add(TKey key, TValue value)
     {
         // Dictionary itself rejects null keys. This check reports the error under the name key
         // instead.
         ArgumentVerifier.CantBeNull(key, "key");
         HashSet<TValue> currentItem = null;
         if (!TryGetValue(key, out currentItem))
         {
             currentItem = new HashSet<TValue>();                
             // This call binds to the base Add(TKey, HashSet) overload, not to this method, so
             // there is no recursion.
             Add(key, currentItem);
         }          
              
         // HashSet ignores duplicates, so adding an existing value leaves the set unchanged.
         currentItem.Add(value);         
     }

     /// <summary>
     /// Returns true if the value exists in the specific key.  The key is not allowed to be null.  False is returned
     /// if the item doesn't exist
     /// </summary>
     /// <param name="key"></param>
     /// <param name="value"></param>
     /// <returns></returns>
     public bool ContainsValue(TKey key, TValue value)
     {
         ArgumentVerifier.CantBeNull(key, "key");
         bool result = false;
         HashSet<TValue> values = null;
         if (TryGetValue(key, out values))
         {
             result = values.Contains(value);
         }                    

         return result;
     }
        
     /// <summary>
     /// Removes the specific value from the specific key.  The item is removed 
     /// from the dictionary if it was the last value in the item's list.  Nothing
     /// occurs if the value item doesn't exist.
     /// </summary>
     public void Remove(TKey key, TValue value)
     {
         ArgumentVerifier.CantBeNull(key, "key");
         HashSet<TValue> currentItem = null;
         if (TryGetValue(key, out currentItem))
         {
             currentItem.Remove(value);
             // An empty set is never kept, so ContainsKey stays true only while a key has at least
             // one value.
             if (currentItem.Count <= 0)
             {
                 Remove(key);
             }                    
         }            
     }

     /// <summary>
     /// Merges the passed in dictionary to the one being passed.  If duplicates
     /// are found, they are not added (since multi value dictionaries don't
     /// allow duplicated).
     /// </summary>        
     public void Merge(MultiValueDictionary<TKey, TValue> toMergeWith)
     {
         if (toMergeWith == null) return;
           
         // Values are copied into sets owned by this dictionary. The incoming HashSets are not
         // shared.
         foreach (KeyValuePair<TKey, HashSet<TValue>> kvp in toMergeWith)
         {
             foreach (TValue value in kvp.Value)
             {
                 Add(kvp.Key, value);
             }
         }
     }

     /// <summary>
     /// Returns the items of the specified key if the key is present and if the item is 
     /// a valid item.  Null is returned if neither of these conditions are met.
     /// If _returnEmptySet is true, then this method returns empty set instead of null 
     /// when there are no items for a given key. 
     /// </summary>        
     public HashSet<TValue> GetValues(TKey key, bool returnEmptySet)
     {
         HashSet<TValue> values = null;
         // Returns the live internal set when the key exists, so changing it changes the
         // dictionary, and emptying it leaves an empty entry behind.
         if (!TryGetValue(key, out values) && returnEmptySet)
         {
             values = new HashSet<TValue>();
         }

         return values;            
     }
    
     /// <summary>
     /// Tries to find the specific value in the dictionary.  If found, TRUE is returned
     /// and the out parameter contains the key.  False is returned if the
     /// value isn't in the dictionary, and the out parameter 
     /// is set to the default(T) value.
     /// </summary>  
     public bool TryGetKey(TValue value, out TKey key)
     {
         ArgumentVerifier.CantBeNull(value, "value");
         key = default(TKey);

         // Linear scan over all values. With a value held under several keys, the first key met in
         // enumeration order is returned.
         foreach (var kvp in this)
         {
             foreach (var valueInValues in kvp.Value)
             {
                 if (value.Equals(valueInValues))
                 {
                     key = kvp.Key;
                     return true;
                 }
             }               
         }            

         return false;
     }
    }
}
