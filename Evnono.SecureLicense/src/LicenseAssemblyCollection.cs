using System;
using System.Collections.Generic;
using System.Collections;

namespace Evnono.SecureLicense
{
	/// <summary>
	/// Collection of Type objects used for assemblies with my own LicenseType wrapper.
	/// </summary>
	public class LicenseAssemblyCollection : CollectionBase 
	{

		/// <summary>
		/// Add's an item to the collection
		/// </summary>
		/// <param name="item">Item to add</param>
		/// <returns>New collection count</returns>
		public int Add(LicenseAssembly item) 
		{
			// Returns the index of the added item, as IList.Add does.
			return List.Add(item);
		}

		/// <summary>
		/// Inserts an item to the collection
		/// </summary>
		/// <param name="index">Index to insert the item at</param>
		/// <param name="item">Item to add</param>
		public void Insert(int index, LicenseAssembly item) 
		{
			List.Insert(index, item);
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="item">Item to remove</param>
		public void Remove(LicenseAssembly item) 
		{
			List.Remove(item);
		}

		/// <summary>
		/// Checks to see whether an object exists in the collection
		/// </summary>
		/// <param name="item">Item to check for existence</param>
		/// <returns>true for exists, false for does not exist</returns>
		public bool Contains(LicenseAssembly item) 
		{
			return List.Contains(item);
		}

		/// <summary>
		/// Returns the index of an object
		/// </summary>
		/// <param name="item">Item to get an index for</param>
		/// <returns>0 based index for the item.</returns>
		public int IndexOf(LicenseAssembly item) 
		{
			return List.IndexOf(item);
		}

		/// <summary>
		/// Copies the collection to an array starting at index
		/// </summary>
		/// <param name="array">Array to copy into</param>
		/// <param name="index">Index to start at.</param>
		public void CopyTo(LicenseAssembly[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Gets/Sets a the Type at a particular index
		/// </summary>
		public LicenseAssembly this[int index]
		{
			// The index must lie in range; the cast fails if an item of another type was put in
			// through the untyped IList.
			get { return (LicenseAssembly)List[index]; }
			set { List[index] = value; }
		}

	}
}
