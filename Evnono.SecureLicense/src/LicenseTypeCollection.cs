/*
 * Typed wrapper over CollectionBase that holds LicenseType items. It offers casting accessors and
 * a Validate that requires every type to pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    public class LicenseTypeCollection : CollectionBase
    {
        #region Member Methods

        /// <summary>
        /// Stops at the first license type whose Validate returns false. Example: with three types
        /// where the second fails, the third is never validated. An empty collection returns true.
        /// </summary>
        public bool Validate(LicenseContext context)
        {
            for (int i = 0; i < List.Count; i++)
            {
                if (((LicenseType)List[i]).Validate(context) == false)
                {
                    return false;
                }
            }
            return true;
        }

        public int Add(LicenseType item)
        {
            return List.Add(item);
        }

        public void Insert(int index, LicenseType item)
        {
            List.Insert(index, item);
        }

        public void Remove(LicenseType item)
        {
            List.Remove(item);
        }

        public bool Contains(LicenseType item)
        {
            return List.Contains(item);
        }

        public int IndexOf(LicenseType item)
        {
            return List.IndexOf(item);
        }

        public void CopyTo(LicenseType[] array, int index)
        {
            List.CopyTo(array, index);
        }

        #endregion

        #region Member Properties

        /// <summary>
        /// The cast on get assumes that only LicenseType items were stored, as the typed Add,
        /// Insert and this setter provide.
        /// </summary>
        public LicenseType this[int index]
        {
            get { return (LicenseType)List[index]; }
            set { List[index] = value; }
        }

        #endregion
    }
}
