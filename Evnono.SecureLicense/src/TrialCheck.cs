/*
 * Check that passes for every context and carries no settings. It serializes to an empty element
 * named "TrialCheck", and FromXml only checks that the incoming element has that name.
 */
using System;
using System.Text;
using System.Xml;
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    public class TrialCheck : LicenseCheck
    {
        public TrialCheck()
        {
            _CheckName = "TrialCheck";
        }

        public override bool Validate(LicenseContext context)
        {
            // The context is ignored; the result is true in every case.
            return true;
        }

        internal override string ToXml()
        {
            StringBuilder Sb = new StringBuilder();
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.OmitXmlDeclaration = true;
            using (XmlWriter xw = XmlWriter.Create(Sb, xws))
            {
                try
                {
                    // Writes only the opening and closing of the element, because the check stores
                    // no data.
                    xw.WriteStartElement(this._CheckName);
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
            // A wrong element name raises a plain ApplicationException, unlike ToXml, whose errors
            // are wrapped in LicenseException.
            if (xmlData.Name != this._CheckName)
            {
                throw new ApplicationException("Node name does not match the check name.");
            }
        }
    }
}
