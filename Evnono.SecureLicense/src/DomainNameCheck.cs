/*
 * Checks the host name of the current web request against a list of allowed domains, and converts
 * that list to and from an XML fragment. Validate looks at the host only when
 * SecureLicense.HasWebContext is true. Outside a web request it returns false. ToXml writes one
 * DomainName element with a value attribute for each stored entry, under an element named after
 * the check. FromXml reads those elements back and appends them to the same list that
 * ValidDomainNames exposes.
 */
using System;
using System.Web;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;

namespace Evnono.SecureLicense
{
    public class DomainNameCheck : LicenseCheck
    {
        /// <summary>
        /// Callers fill this list through ValidDomainNames, FromXml appends to it, and Validate and
        /// ToXml read it. FromXml never clears it, so loading twice keeps both sets of entries.
        /// </summary>
        private List<string> _ValidDomainNames = new List<string>();

        #region Constructors

        public DomainNameCheck()
        {
            // This name is also the root element name that ToXml writes and FromXml requires.
            _CheckName = "DomainNameCheck";
        }

        #endregion

        #region Member Methods

        public override bool Validate(LicenseContext context)
        {
            // Stays false when there is no web context, so callers outside a web request get false
            // rather than an exception.
            bool isValid = false;
            try
            {
                if (SecureLicense.HasWebContext)
                {
                    // An empty list is treated as a configuration error, not as "no match". The
                    // exception is caught below and wrapped again.
                    if (ValidDomainNames.Count == 0)
                    {
                        throw new LicenseException(this.GetType(), this,
                            "DomainNameCheck must contain at least one domain name.");
                    }
                    else
                    {
                        // The host and each entry are upper-cased so that the ordinal comparisons
                        // below ignore case.
                        string thisHost = HttpContext.Current.Request.Url.Host.ToUpper();
                        for (int i = 0; i < _ValidDomainNames.Count; i++)
                        {
                            string validDomain = _ValidDomainNames[i].TrimStart('.').ToUpper();
                            // Entries that are empty after trimming, such as "." or "", are
                            // skipped and never match any host.
                            if (validDomain.Length > 0 &&
                                (thisHost == validDomain ||
                                 thisHost.EndsWith("." + validDomain, StringComparison.Ordinal)))
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the empty-list exception above, reaches the caller as a
                // LicenseException that wraps the original.
                throw new LicenseException(this.GetType(), this, "Error in Validate for DomainNameCheck.", ex);
            }
            return isValid;
        }

        #region Serialization Methods

        internal override string ToXml()
        {
            // Declaration is omitted so the fragment can be placed inside a larger license
            // document.
            StringBuilder Sb = new StringBuilder();
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.OmitXmlDeclaration = true;
            using (XmlWriter xw = XmlWriter.Create(Sb, xws))
            {

                try
                {
                    xw.WriteStartElement(this._CheckName);
                    for (int i = 0; i < _ValidDomainNames.Count; i++)
                    {
                        xw.WriteStartElement("DomainName");
                        xw.WriteAttributeString("value", _ValidDomainNames[i]);
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    xw.Flush();
                }
                catch (Exception ex)
                {
                    throw new LicenseException(this.GetType(), this,
                        "Error converting check to xml.", ex);
                }
            }
            return Sb.ToString();
        }

        internal override void FromXml(XmlElement xmlData)
        {
            // This name mismatch is thrown outside the try, so it stays a plain
            // ApplicationException. A missing value attribute below is inside the try and gets
            // wrapped in LicenseException.
            if (xmlData.Name != this._CheckName)
            {
                throw new ApplicationException("Node name does not match the check name.");
            }
            try
            {
                XmlNodeList DomainNames = xmlData.SelectNodes("DomainName");
                for (int i = 0; i < DomainNames.Count; i++)
                {
                    // A missing value attribute aborts the load, but entries appended before the
                    // bad node stay in the list.
                    XmlAttribute DomainValue = DomainNames[i].Attributes["value"];
                    if (DomainValue == null)
                    {
                        throw new ApplicationException("DomainName node requires a 'value' attribute.");
                    }
                    else
                    {
                        _ValidDomainNames.Add(DomainValue.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LicenseException(this.GetType(), this,
                   "Error creating check from xml.", ex);
            }
        }

        #endregion
    
        #endregion

        #region Member Properties

        /// <summary>
        /// Returns the live list, not a copy, so anything added through it changes what Validate
        /// and ToXml see.
        /// </summary>
        public List<string> ValidDomainNames
        {
            get { return _ValidDomainNames; }
        }

        #endregion
    }
}
