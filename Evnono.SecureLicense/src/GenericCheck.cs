/*
 * Abstract base for checks that carry a CheckType string and a CheckValue string alongside the
 * check name, leaving Validate to derived classes.
 */
using System;
using System.Xml;
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    public abstract class GenericCheck : LicenseCheck
    {
        /// <summary>
        /// Holds this class's full type name until a caller assigns another value.
        /// </summary>
        private string _CheckType = "Evnono.SecureLicense.GenericCheck";
        /// <summary>
        /// Empty until set; no check here enforces any format on it.
        /// </summary>
        private string _CheckValue = string.Empty;

        #region Constructors

        public GenericCheck()
        {
            _CheckName = "GenericCheck";
        }

        #endregion

        #region Member Methods

        /// <summary>
        /// Redeclared as abstract, so every concrete subclass must supply its own test.
        /// </summary>
        public abstract override bool Validate(LicenseContext context);

        #region Serialization Methods

        internal override string ToXml()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override void FromXml(XmlElement xmlData)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #endregion

        #region Member Properties

        public string CheckType
        {
            get { return _CheckType; }
            set { _CheckType = value; }
        }

        public string CheckValue
        {
            get { return _CheckValue; }
            set { _CheckValue = value; }
        }

        #endregion
    }
}
