using System;
using System.Text;
using System.Xml;

namespace Evnono.SecureLicense
{
	/// <summary>
	/// Implements a license check on the design time
	/// </summary>
	public class DesigntimeCheck : LicenseCheck
	{

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public DesigntimeCheck()
		{
			// The element name written by ToXml and required by FromXml.
			_CheckName = "DesigntimeCheck";
		}

		/// <summary>
		/// Validates whether the license is used at design time.
		/// </summary>
		/// <param name="context">License Context</param>
		/// <returns>true for valid, false for invalid</returns>
		public override bool Validate(System.ComponentModel.LicenseContext context)
		{
			// verify this license check is only valid during design time usage
			if(context.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime)
				return false;

			return true;
		}

		/// <summary>
		/// Converts a Design Time Check object to Xml text that can be saved to
		/// the xml license file.
		/// </summary>
		/// <returns>XML Text</returns>
		internal override string ToXml()
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			using(XmlWriter xtw = XmlWriter.Create(sb, settings))
			{
				try
				{
					// Write the class node
					xtw.WriteStartElement(_CheckName);
					// The element has no content; its presence alone carries the check.
					xtw.WriteEndElement();
					// flush the xml
					xtw.Flush();
				}
				catch(Exception ex)
				{
					throw new System.ComponentModel.LicenseException(this.GetType(),this,"Error converting check to xml.",ex);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Read the check from an XML Node.
		/// </summary>
		/// <param name="xmlData">Xml from the license.</param>
		internal override void FromXml(XmlElement xmlData)
		{
			// Only the element name is checked; any child content is ignored.
			if(xmlData.Name != _CheckName)
				throw new ApplicationException("Node name does not match the check name.");		}

	}
}
