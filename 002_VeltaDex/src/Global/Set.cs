using System;
using System.Collections.Generic;
using System.Linq;

namespace VeltaDex.Global
{
    /// <summary>
    /// Collection backed by a List that rejects duplicates on Add. Equality is whatever
    /// List.Contains uses, so lookups and Add cost O(n) and a set operation on two sets costs
    /// O(n*m).
    /// </summary>
    public sealed class Set<T> : ICollection<T>
    {
      private List<T> setList;

      /// <summary>
      /// Create a generic set object.
      /// </summary>
      public Set()
      {
        setList = new List<T>();
      }
      /// <summary>
      /// Create a generic set from an existing set.
      /// </summary>
      public Set(Set<T> set)
      {
        // Copies the source's list so later changes to either set do not affect the other. The
        // items themselves are shared.
        setList = new List<T>(set.setList);
      }
      /// <summary>
      /// Creates a generic set object with an initial capacity.
      /// </summary>
      public Set(int capacity)
      {
        setList = new List<T>(capacity);
      }
      
      /// <summary>
      /// Adds an item to the set.
      /// </summary>
      public void Add(T item)
      {
        // A duplicate throws instead of returning quietly, so callers must check Contains first if
        // repeats are expected.
        if (setList.Contains(item))
          throw (new SetItemAlreadyExistsException("Tried to add an item that already exists in the set."));
        else
          setList.Add(item);
      }
      /// <summary>
      /// Clear out the set.
      /// </summary>
      public void Clear()
      {
        setList.Clear();
      }
      /// <summary>
      /// Checks if an item is in the set and returns true or false.
      /// </summary>
      public bool Contains(T item)
      {
        return setList.Contains(item);
      }
      /// <summary>
      /// Copies Set to an array.
      /// </summary>
      public void CopyTo(T[] array)
      {
        setList.CopyTo(array);
      }
      /// <summary>
      /// Overloaded CopyTo method that copies Set to an array and allows the setting of the index
      /// </summary>
      public void CopyTo(T[] array, int arrayIndex)
      {
        setList.CopyTo(array, arrayIndex);
      }
      /// <summary>
      /// Removes an item from the set.
      /// </summary>
      public bool Remove(T item)
      {
        return setList.Remove(item);
      }
      /// <summary>
      /// Returns a new set that is the union of the set with another set.
      /// </summary>
      public Set<T> Union(Set<T> unionSet)
      {
        // Writes straight to the inner list to skip the duplicate check, because both inputs
        // already hold no repeats.
        Set<T> returnSet = new Set<T>();
        //Add all items from first set.
        returnSet.setList.AddRange(setList);

        //Find all the items from the second set that are not already in the union set.
        List<T> uniqueItems = unionSet.setList.FindAll(item => (!returnSet.Contains(item)));
        //Add those items to the union set.
        if (uniqueItems != null && uniqueItems.Count > 0)
          returnSet.setList.AddRange(uniqueItems);
        
        //Return the union.
        return returnSet;
      }
      /// <summary>
      /// Returns a new set that is the intersect of the set with another set.
      /// </summary>
      public Set<T> Intersect(Set<T> intersectionSet)
      {
        Set<T> returnSet = new Set<T>();
        List<T> intersectionItems;

        // Scans the smaller set and probes the larger one. Either way the result keeps the order
        // of the set being scanned.
        if (setList.Count >= intersectionSet.setList.Count)
        {
          intersectionItems = intersectionSet.setList.FindAll(item => setList.Contains(item));
        }
        else
        {
          intersectionItems = setList.FindAll(item => intersectionSet.setList.Contains(item));
        }
        //Add those items to the intersection.
        returnSet.setList.AddRange(intersectionItems);

        //Return the intersection.
        return returnSet;
      }
      /// <summary>
      /// Returns a new set that is the union of both sets except the intersection.
      /// </summary>
      public Set<T> Difference(Set<T> differenceSet)
      {
        // Symmetric difference built as union minus intersection. For example, {1,2,3} and {2,3,4}
        // give {1,4}.
        Set<T> returnSet = Union(differenceSet);
        Set<T> intersection = Intersect(differenceSet);

        //Remove the intersection items from the union.
        for (int i = 0; i < intersection.setList.Count; i++)
        {
          // The Contains check is never false here, because every intersection item is also in the
          // union.
          if (returnSet.setList.Contains(intersection.setList[i]))
            returnSet.setList.Remove(intersection.setList[i]);
        }  

        return returnSet;
      }
      /// <summary>
      /// Checks if a set is a subset of another set.
      /// </summary>
      public bool IsSubsetOf(Set<T> subsetTest)
      {
        // A set larger than the other cannot be its subset, so this skips the scan. Two empty sets
        // count as subsets of each other.
        if (setList.Count > subsetTest.setList.Count)
          return false;

        foreach (T item in setList)
        {
          if (!subsetTest.setList.Contains(item))
            return false;
        }

        return true;
      }

      #region IEnumerable<T> Members

      /// <summary>
      /// Gets a new type T enumerator
      /// </summary>
      public IEnumerator<T> GetEnumerator()
      {
        // The enumerator comes from the inner list, so adding or removing items while enumerating
        // throws.
        return setList.GetEnumerator();
      }

      #endregion

      #region IEnumerable Members

      /// <summary>
      /// Gets a new type object enumerator
      /// </summary>
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return setList.GetEnumerator();
      }

      #endregion

      #region ICollection<T> Members
      /// <summary>
      /// Gets the number of items in the set.
      /// </summary>
      public int Count
      {
        get { return setList.Count; }
      }
      /// <summary>
      /// Always returns false.  The collection is not read-only.
      /// </summary>
      public bool IsReadOnly
      {
        get { return false; }
      }

      #endregion
    }
}
