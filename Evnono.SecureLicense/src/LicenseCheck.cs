/*
 * Abstract base for the license checks. Each subclass supplies Validate against a LicenseContext
 * and converts itself to and from an XML element. It also sets the protected _CheckName that names
 * that element.
 */
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    public abstract class LicenseCheck
    {
        /// <summary>
        /// Empty unless a subclass constructor assigns it. The subclasses here set it to their
        /// element name, which their FromXml compares with the incoming node.
        /// </summary>
        protected string _CheckName = string.Empty;

        #region Constructors

        public LicenseCheck()
        {
        }

        #endregion

        #region Member Methods

        public abstract bool Validate(LicenseContext context);

        #region Serialization Methods

        internal abstract string ToXml();

        internal abstract void FromXml(XmlElement xmlData);

        #endregion

        #endregion

        #region Member Properties

        /// <summary>
        /// Read-only to callers; only derived classes can change the name.
        /// </summary>
        public string CheckName
        {
            get { return _CheckName; }
        }

        #endregion
    }
}
