/*
 * Plain record of a license holder: first and last name, company, email, phone and purchase date.
 * Each is a read/write property with no validation. The strings start empty rather than null.
 */
using System;

namespace Evnono.SecureLicense
{
    public class LicenseOwner
    {
        #region Private Variables

        private string _FirstName = string.Empty;
        private string _LastName = string.Empty;
        private string _CompanyName = string.Empty;
        private string _Email = string.Empty;
        private string _Phone = string.Empty;
        /// <summary>
        /// Until assigned, reads as DateTime.MinValue rather than a real date.
        /// </summary>
        private DateTime _PurchaseDate = DateTime.MinValue;

        #endregion

        #region Constructors

        public LicenseOwner()
        {
        }

        #endregion

        #region Member Properties

        public string FirstName
        {
            get { return _FirstName; }
            set { _FirstName = value; }
        }

        public string LastName
        {
            get { return _LastName; }
            set { _LastName = value; }
        }

        public string CompanyName
        {
            get { return _CompanyName; }
            set { _CompanyName = value; }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }

        public string Phone
        {
            get { return _Phone; }
            set { _Phone = value; }
        }

        public DateTime PurchaseDate
        {
            get { return _PurchaseDate; }
            set { _PurchaseDate = value; }
        }

        #endregion
    }
}
