using System;
using System.Text;
using System.Xml;
using System.ComponentModel;
using System.Web;
using System.Web.UI;

namespace Evnono.SecureLicense
{
    public class LocalMachineCheck : LicenseCheck
    {
        public LocalMachineCheck()
        {
            _CheckName = "LocalMachineCheck";
        }

        public override bool Validate(LicenseContext context)
        {
            bool isValid = false;
            if (!SecureLicense.HasWebContext || (SecureLicense.HasWebContext && HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"] == "127.0.0.1"))
            {
                isValid = true;
            }
            return isValid;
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
                    // An empty element is written because there is no data to store; FromXml
                    // expects the same name.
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
            // Nothing is read beyond the name. A mismatched element raises ApplicationException
            // directly, not wrapped in LicenseException.
            if (xmlData.Name != this._CheckName)
            {
                throw new ApplicationException("Node name does not match the check name.");
            }
        }
    }
}
