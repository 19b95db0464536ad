using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Evnono.SecureLicense
{
	/// <summary>
	/// Implements a license check on the Machine Name
	/// </summary>
	public class MachineNameCheck : LicenseCheck
	{
		/// <summary>
		/// Current Machine Name - for quick access
		/// </summary>
		private string _CurrentMachineName = Environment.MachineName.ToUpper();
		/// <summary>
		/// List of valid machine names
		/// </summary>
		private List<string> _ValidMachineNames = new List<string>();

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public MachineNameCheck()
		{
			// The name written by ToXml and required by FromXml; a license file must use this
			// exact element name.
			_CheckName = "MachineNameCheck";
		}
		/// <summary>
		/// Validates whether the license is valid on the current machine.
		/// </summary>
		/// <param name="context">License Context</param>
		/// <returns>true for valid, false for invalid</returns>
		public override bool Validate(System.ComponentModel.LicenseContext context)
		{
			bool Result = false;

			try
			{
				// An empty list is an error rather than a silent failure, so a check read from a
				// node with no MachineName children always throws here.
				if (ValidMachineNames.Count == 0)
					throw new System.ComponentModel.LicenseException(this.GetType(), this, "MachineNameCheck must contain at least one machine name.");

				// Both sides are upper-cased, so "buildbox" in the license matches a machine named
				// "BUILDBOX".
				for (int i = 0; i < _ValidMachineNames.Count; i++)
					if (_ValidMachineNames[i].ToUpper() == _CurrentMachineName)
					{
						Result = true;
						break;
					}
			}
			catch(Exception ex)
			{
				// This also wraps the empty-list exception above, so callers see it as the inner
				// exception of a second LicenseException.
				throw new System.ComponentModel.LicenseException(this.GetType(), this,"Error in Validate for MachineNameCheck.", ex);
			}

			// False when no listed name matches; this is a normal result, not an exception.
			return Result;
		}

		/// <summary>
		/// Converts a Machine Name Check object to Xml text that can be saved to
		/// the xml license file.
		/// </summary>
		/// <returns>XML Text</returns>
		internal override string ToXml()
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			// The declaration is omitted so this fragment can be embedded inside a larger license
			// document.
			using(XmlWriter xtw = XmlWriter.Create(sb, settings))
			{
				try
				{
					// Write the class node
					xtw.WriteStartElement(_CheckName);

					// Write the array of strings for machine names
					for (int i = 0; i < _ValidMachineNames.Count; i++)
					{
						xtw.WriteStartElement("MachineName");
						// Names are written as given, without upper-casing, so a round trip keeps
						// the original case.
						xtw.WriteAttributeString("value",_ValidMachineNames[i]);
						xtw.WriteEndElement();
					}

					// close our main node and flush the file
					xtw.WriteEndElement();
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
			// The element name must equal the check name, or this throws before any names are
			// read.
			if(xmlData.Name != _CheckName)
				throw new ApplicationException("Node name does not match the check name.");

			try
			{
				// Just look for all the named nodes MachineName and add them to the array
				XmlNodeList nodes = xmlData.SelectNodes("MachineName");
				for(int i = 0;i<nodes.Count;i++)
				{
					// make sure we have an attribute called value
					XmlAttribute attr = nodes[i].Attributes["value"];
					// One MachineName node without a value aborts the whole read, but names added
					// before it stay in the list.
					if(attr == null)
						throw new ApplicationException("MachineName node requires a 'value' attribute.");
					// Names are appended, so reading twice into the same object keeps duplicates.
					_ValidMachineNames.Add(attr.Value);
				}
			}
			catch(Exception ex)
			{
				throw new System.ComponentModel.LicenseException(this.GetType(),this,"Error creating check from xml.",ex);
			}

		}

		/// <summary>
		/// Returns a list of valid machine names
		/// </summary>
		public List<string> ValidMachineNames
		{
			get{ return _ValidMachineNames;}
		}

	}
}
