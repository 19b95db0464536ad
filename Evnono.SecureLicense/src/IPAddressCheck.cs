/*
 * Holds a list of allowed IP addresses as strings and decides whether the current host has one of
 * them. Validate takes the host address from the web request when one is active and from a DNS
 * lookup of the machine name otherwise. Any failure in Validate comes out as a LicenseException.
 * ToXml and FromXml turn the list into, and back from, an element named after the check with one
 * IPAddress child per entry, each carrying a value attribute. FromXml appends to the current list
 * rather than replacing it.
 */
using System;
using System.Net;
using System.Web;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    /// <summary>
    /// Passes when the server's address, or in non-web code one of this machine's addresses, is in
    /// the list.
    /// </summary>
    public class IPAddressCheck : LicenseCheck
    {
        /// <summary>
        /// Entries are kept exactly as written. The web branch of Validate parses them as
        /// addresses, and the other branch compares them as text.
        /// </summary>
        private List<string> _ValidIPAddresses = new List<string>();

        #region Constructors

        public IPAddressCheck()
        {
            // _CheckName is the element name ToXml writes and FromXml requires. It is also the
            // case label SecureLicense uses to build this check from a key.
            _CheckName = "IPAddressCheck";
        }

        #endregion

        #region Member Methods

        /// <summary>
        /// With an empty list this returns false. Exceptions from address parsing, HttpContext or
        /// the DNS lookup are rethrown as a LicenseException, with the original as the inner
        /// exception.
        /// </summary>
        public override bool Validate(LicenseContext context)
        {
            bool isValid = false;
            try
            {
                if (SecureLicense.HasWebContext)
                {
                    // In a web request the server's local address is compared, not the client's;
                    // an unparsable list entry throws and is wrapped below.
                    IPAddress thisAddress = IPAddress.Parse(HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"]);
                    for (int i = 0; i < _ValidIPAddresses.Count; i++)
                    {
                        // Entries are parsed on every call, and parsing stops at the first match,
                        // so entries after a match are not parsed on that call.
                        IPAddress iAddr = IPAddress.Parse(_ValidIPAddresses[i]);
                        if (iAddr.Equals(thisAddress))
                        {
                            isValid = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Outside the web, addresses come from DNS for the machine name and are
                    // compared as exact strings, so a differently written form of the same address
                    // does not match.
                    IPHostEntry thisIpAddress = Dns.GetHostEntry(Environment.MachineName);
                    IPAddress[] addresses = thisIpAddress.AddressList;
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        if (_ValidIPAddresses.Contains(addresses[i].ToString()))
                        {
                            isValid = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new LicenseException(this.GetType(), this, "Error in Validate for IPAddressCheck.", ex);
            }
            return isValid;
        }

        #region Serialization Methods

        internal override string ToXml()
        {
            StringBuilder Sb = new StringBuilder();
            // With no XML declaration the output is a bare fragment, which SecureLicense writes
            // raw inside its Checks element.
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.OmitXmlDeclaration = true;
            using (XmlWriter xw = XmlWriter.Create(Sb, xws))
            {
                try
                {
                    xw.WriteStartElement(this._CheckName);
                    // With an empty list the result is a single empty element named after the
                    // check.
                    for (int i = 0; i < _ValidIPAddresses.Count; i++)
                    {
                        xw.WriteStartElement("IPAddress");
                        xw.WriteAttributeString("value", _ValidIPAddresses[i]);
                        xw.WriteEndElement();
                    }
                    xw.WriteEndElement();
                    // Flushing moves the writer's buffered output into Sb before Sb is read.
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
            // This test sits outside the try, so a wrong element name raises an
            // ApplicationException rather than a LicenseException.
            if (xmlData.Name != this._CheckName)
            {
                throw new ApplicationException("Node name does not match the check name.");
            }
            try
            {
                // A bare name in SelectNodes matches only direct IPAddress children, not deeper
                // ones.
                XmlNodeList IPAddresses = xmlData.SelectNodes("IPAddress");
                
                for (int i = 0; i < IPAddresses.Count; i++)
                {
                    XmlAttribute IPValue = IPAddresses[i].Attributes["value"];
                    if (IPValue == null)
                    {
                        // A missing attribute stops the load partway through, and any entries
                        // already added stay in the list.
                        throw new ApplicationException("IPAddress node requires a 'value' attribute.");
                    }
                    else
                    {
                        // Entries are appended, so calling FromXml twice on the same element
                        // doubles every entry.
                        _ValidIPAddresses.Add(IPValue.Value);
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
        /// There is no setter, but the getter returns the live list, so callers add or remove
        /// entries through it; SecureLicense fills it this way when loading.
        /// </summary>
        public List<string> ValidIPAddresses
        {
            get { return _ValidIPAddresses; }
        }

        #endregion
        }
}
