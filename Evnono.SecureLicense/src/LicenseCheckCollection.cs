using System;
using System.Collections;
using System.Collections.Generic;

namespace Evnono.SecureLicense
{
	/// <summary>
	/// Collection of license checks.
	/// </summary>
	public class LicenseCheckCollection : CollectionBase
	{
		/// <summary>
		/// Iterate through each member in the collection and apply the license check
		/// </summary>
		/// <returns>true on validated, false otherwise</returns>
		public bool Validate(System.ComponentModel.LicenseContext context)
		{
			// Iterate through the collection
			for (int i = 0; i < List.Count; i++)
			{
				// Validate each member until we find the first one that fails at which point
				// we'll abort and return false, otherwise return true.
				if(!((LicenseCheck)List[i]).Validate(context))
					return false;
			}

			// An empty collection validates as true, so a license with no checks passes.
			return true;
		}

		/// <summary>
		/// Finds all the license checks with a particular check name.
		/// </summary>
		/// <param name="checkName">Check name to search for</param>
		/// <returns>List of all checks with that name.</returns>
		public List<LicenseCheck> FindCheckByType(string checkName)
		{
			// Iterate through the collection adding each check with a matching name to the
			// result set which will generally be 1 or 0
			List<LicenseCheck> results = new List<LicenseCheck>();
			for (int i = 0; i < List.Count; i++)
			{
				LicenseCheck check = (LicenseCheck)List[i];
				// The match is exact and case-sensitive.
				if(check.CheckName == checkName)
					results.Add(check);
			}
			// An empty list, never null, when nothing matches.
			return results;
		}

		/// <summary>
		/// Returns the index of the added check.
		/// </summary>
		public int Add(LicenseCheck item) 
		{
			return List.Add(item);
		}

		public void Insert(int index, LicenseCheck item) 
		{
			List.Insert(index, item);
		}

		public void Remove(LicenseCheck item) 
		{
			List.Remove(item);
		}

		public bool Contains(LicenseCheck item) 
		{
			return List.Contains(item);
		}

		public int IndexOf(LicenseCheck item) 
		{
			return List.IndexOf(item);
		}

		public void CopyTo(LicenseCheck[] array, int index) 
		{
			List.CopyTo(array, index);
		}

		public LicenseCheck this[int index]
		{
			get { return (LicenseCheck)List[index]; }
			set { List[index] = value; }
		}

	}
}
