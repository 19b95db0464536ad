/*
 * Represents a license kept as XML, which can be read from a signed key, filled from an unsigned
 * template, or written back out as either. Loading runs through LoadLicenseFromXml. That method
 * validates the text against a schema embedded in this assembly, then reads Owner, Support and
 * each LicenseType with its assemblies and checks into collections created on first use. Writing
 * runs through BuildLicenseKeyXml, which emits the same structure using each check's own ToXml
 * fragment, and signs the result when a LicenseKeyManager is passed. Validate hands a
 * LicenseContext to the license types, and HasWebContext tells checks such as IPAddressCheck
 * whether a web request is active.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Web;

namespace Evnono.SecureLicense
{
    /// <summary>
    /// A license held as signed XML: loading checks signature and schema, then fills owner, support
    /// and license types from the document.
    /// </summary>
    public class SecureLicense : License
    {
        #region Private Variables

        /// <summary>
        /// The provider passed to the key constructors; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private SecureLicenseProvider _Owner;
        /// <summary>
        /// The raw key text passed to a constructor, returned by LicenseKey. LoadLicenseKey and
        /// LoadLicenseTemplate do not change it.
        /// </summary>
        private string _LicenseKey;
        /// <summary>
        /// This field and the two below are created on first access through their properties, so
        /// reading them through the properties never gives null.
        /// </summary>
        private LicenseTypeCollection _LicenseTypes;
        private LicenseOwner _LicenseOwner;
        private LicenseSupport _LicenseSupport;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty license, to be filled by LoadLicenseTemplate, by LoadLicenseKey, or by
        /// setting properties before CreateLicenseKey or CreateLicenseTemplate.
        /// </summary>
        public SecureLicense()
        {
        }

        /// <summary>
        /// Throws if the key's signature or schema is invalid; the public key comes from the
        /// resources of the given type's assembly.
        /// </summary>
        public SecureLicense(SecureLicenseProvider owner, Type type, string keyData)
        {
            _Owner = owner;
            _LicenseKey = keyData;
            LicenseKeyManager keyManager = new LicenseKeyManager(type);
            LoadLicenseKey(keyManager, keyData);
        }

        public SecureLicense(SecureLicenseProvider owner, Type type, XmlDocument keyDataDoc)
        {
            _Owner = owner;
            // The stored text and the parsed data both come from the same OuterXml string.
            _LicenseKey = keyDataDoc.OuterXml;
            LicenseKeyManager keyManager = new LicenseKeyManager(type);
            LoadLicenseKey(keyManager, keyDataDoc);
        }

        #endregion

        #region Member Methods

        public bool Validate(LicenseContext context)
        {
            // The result comes from LicenseTypeCollection.Validate. If no types were loaded, the
            // property first creates an empty collection.
            return LicenseTypes.Validate(context);
        }

        public void LoadLicenseTemplate(XmlDocument docTemplate)
        {
            // Goes through the string overload, so the document is turned into text and parsed
            // again, including the schema check.
            LoadLicenseTemplate(docTemplate.OuterXml);
        }

        /// <summary>
        /// Loads without any signature check, so templates can be unsigned.
        /// </summary>
        public void LoadLicenseTemplate(string xmlTemplate)
        {
            LoadLicenseFromXml(xmlTemplate);
        }

        public void LoadLicenseKey(LicenseKeyManager keyManager, XmlDocument keyDataDoc)
        {
            // The document is turned into text so that the signature check and the parser see the
            // same string.
            LoadLicenseKey(keyManager, keyDataDoc.OuterXml);
        }

        /// <summary>
        /// The signature is checked before parsing so no data from an unsigned or altered key is
        /// ever loaded.
        /// </summary>
        public void LoadLicenseKey(LicenseKeyManager keyManager, string keyData)
        {
            //validate the key signature first
            if (!keyManager.IsSignatureValid(keyData))
            {
                throw new ApplicationException("License key signature is not valid.");
            }
            // Reached only when the signature matches, and schema errors can still throw after
            // that.
            LoadLicenseFromXml(keyData);
        }

        private void LoadLicenseFromXml(string keyData)
        {
            XmlDocument XmlDoc = new XmlDocument();
            // A null resolver keeps the parser from fetching external entities or DTDs.
            XmlDoc.XmlResolver = null;

            //Setup the schema for validation
            XmlSchema schema = new XmlSchema();
            string schemaPath = "Evnono.SecureLicense.SecureLicenseSchema.xsd";
            // The schema is an embedded resource; renaming the namespace or file breaks this path.
            using (Stream schemaStream = GetType().Assembly.GetManifestResourceStream(schemaPath))
            {
                // With a null handler, XmlSchema.Read throws if the embedded schema is malformed
                // instead of reporting the problem to a callback.
                schema = XmlSchema.Read(schemaStream, null);
                schema.Namespaces.Add("sl", "http://www.w3.org/2001/XMLSchema");
            }
            // The schema must be in XmlDoc.Schemas before Validate runs, because Validate checks
            // the loaded document against that set.
            XmlDoc.Schemas.Add(schema);
            // LoadXml throws an XmlException on malformed text before any schema check takes
            // place.
            XmlDoc.LoadXml(keyData);
            
            //Set up a event handler for the schema validation
            bool ContainsSchemaErrors = false;
            // Validation errors are only recorded here and turned into one exception after
            // Validate returns.
            ValidationEventHandler eventHandler = new ValidationEventHandler(
                (object sender, ValidationEventArgs e) =>
                    {
                        ContainsSchemaErrors = true;
                    });
            XmlDoc.Validate(eventHandler);

            if (ContainsSchemaErrors)
            {
                throw new ApplicationException("License xml document contains schema errors.");
            }

            //Load the Owner
            XmlNode Owner = XmlDoc.DocumentElement.SelectSingleNode("Owner");
            // The local XmlNode named Owner hides the Owner property, so the property is reached
            // through this. SelectSingleNode returns null for a missing child, and reading
            // InnerText on null throws.
            this.Owner.FirstName = Owner.SelectSingleNode("FirstName").InnerText;
            this.Owner.LastName = Owner.SelectSingleNode("LastName").InnerText;
            this.Owner.CompanyName = Owner.SelectSingleNode("CompanyName").InnerText;
            this.Owner.Email = Owner.SelectSingleNode("Email").InnerText;
            this.Owner.Phone = Owner.SelectSingleNode("Phone").InnerText;
            DateTime PurchaseDate = DateTime.MinValue;
            // An unparsable date leaves PurchaseDate at MinValue instead of failing the load.
            DateTime.TryParse(Owner.SelectSingleNode("PurchaseDate").InnerText, out PurchaseDate);
            this.Owner.PurchaseDate = PurchaseDate;

            //Load the Support
            XmlNode Support = XmlDoc.DocumentElement.SelectSingleNode("Support");
            // The same naming clash applies to Support, with the same lookups by element name, so
            // their order in the file does not matter.
            this.Support.CompanyName = Support.SelectSingleNode("CompanyName").InnerText;
            this.Support.CompanyUrl = Support.SelectSingleNode("CompanyUrl").InnerText;
            this.Support.ProductName = Support.SelectSingleNode("ProductName").InnerText;
            this.Support.ProductUrl = Support.SelectSingleNode("ProductUrl").InnerText;
            this.Support.Email = Support.SelectSingleNode("Email").InnerText;
            this.Support.Phone = Support.SelectSingleNode("Phone").InnerText;


            //Load Assemblies and Checks
            XmlNodeList LicenseTypes = XmlDoc.DocumentElement.SelectNodes("LicenseTypes/LicenseType");
            // Types are appended to any already loaded, so loading twice duplicates them.
            foreach (XmlNode LicenseTypeItem in LicenseTypes)
            {
                LicenseType licenseType = new LicenseType();
                // Each type is added to the collection before its assemblies and checks are read,
                // so an exception partway through leaves a partly filled type in place.
                licenseType.Name = LicenseTypeItem.Attributes["name"].Value;
                this.LicenseTypes.Add(licenseType);
                //Add Assemblies
                XmlNodeList LicenseAssemblies = LicenseTypeItem.SelectNodes("Assemblies/Assembly");
                foreach (XmlNode LicenseAssemblyItem in LicenseAssemblies)
                {
                    LicenseAssembly assembly = new LicenseAssembly();
                    assembly.Name = LicenseAssemblyItem.Attributes["name"].Value;
                    // bool.Parse accepts True or False in any letter case, which matches what
                    // BuildLicenseKeyXml writes; any other text throws a FormatException.
                    assembly.ProtectAllClasses = bool.Parse(LicenseAssemblyItem.Attributes["protectAllClasses"].Value);
                    licenseType.LicenseAssemblies.Add(assembly);
                }

                //Load Checks
                XmlNodeList Checks = LicenseTypeItem.SelectNodes("Checks/*");

                foreach (XmlNode NodeItem in Checks)
                {
                    string name = NodeItem.Name;

                    // Element names not listed here are ignored without error.
                    switch (name)
                    {
                        // This check and the next two carry no data in this loader, so any
                        // children under their elements are not read.
                        case "TrialCheck":
                            licenseType.LicenseChecks.Add(new TrialCheck());
                            break;

                        case "LocalMachineCheck":
                            licenseType.LicenseChecks.Add(new LocalMachineCheck());
                            break;

                        case "DesigntimeCheck":
                            licenseType.LicenseChecks.Add(new DesigntimeCheck());
                            break;

                        case "IPAddressCheck":
                            IPAddressCheck IPCheck = new IPAddressCheck();
                            // The IPAddress-with-value shape that IPAddressCheck.ToXml writes is
                            // read directly here, not through FromXml. ChildNodes includes any
                            // kind of node, and a non-element child such as a comment has null
                            // Attributes, so reading from it throws.
                            foreach (XmlNode IPAddressItem in NodeItem.ChildNodes)
                            {
                                IPCheck.ValidIPAddresses.Add(IPAddressItem.Attributes["value"].Value);
                            }
                            licenseType.LicenseChecks.Add(IPCheck);
                            break;

                        case "DomainNameCheck":
                            // Built the same way as the IP list: every child node must carry a
                            // value attribute.
                            DomainNameCheck DomainCheck = new DomainNameCheck();
                            foreach (XmlNode DomainNameItem in NodeItem.ChildNodes)
                            {
                                DomainCheck.ValidDomainNames.Add(DomainNameItem.Attributes["value"].Value);
                            }
                            licenseType.LicenseChecks.Add(DomainCheck);
                            break;

                        case "MachineNameCheck":
                            // Built the same way again, this time filling ValidMachineNames.
                            MachineNameCheck MachineCheck = new MachineNameCheck();
                            foreach (XmlNode MachineNameItem in NodeItem.ChildNodes)
                            {
                                MachineCheck.ValidMachineNames.Add(MachineNameItem.Attributes["value"].Value);
                            }
                            licenseType.LicenseChecks.Add(MachineCheck);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes owner, support and license types as XML, then signs it when a key manager is
        /// given; with null the result is an unsigned template.
        /// </summary>
        private string BuildLicenseKeyXml(LicenseKeyManager keyManager)
        {
            // Builds the text with a writer first, then loads it into this DOM.
            XmlDocument XmlDoc = new XmlDocument();
            StringBuilder Sb = new StringBuilder();
            using (XmlTextWriter textWriter = new XmlTextWriter(new StringWriterWithEncoding(Sb, Encoding.UTF8)))
            {
                textWriter.Formatting = Formatting.Indented;
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("SecureLicense");
                // The version is always written as 1.0, and LoadLicenseFromXml does not read it
                // back.
                textWriter.WriteAttributeString("version", "1.0");

                #region Owner

                textWriter.WriteStartElement("Owner");
                textWriter.WriteElementString("FirstName", Owner.FirstName);
                textWriter.WriteElementString("LastName", Owner.LastName);
                textWriter.WriteElementString("CompanyName", Owner.CompanyName);
                textWriter.WriteElementString("Email", Owner.Email);
                textWriter.WriteElementString("Phone", Owner.Phone);
                // Written with the current culture's format; the reader's DateTime.TryParse must
                // use a matching culture or the date becomes MinValue.
                textWriter.WriteElementString("PurchaseDate", Owner.PurchaseDate.ToString());
                textWriter.WriteEndElement();

                #endregion

                #region Support

                textWriter.WriteStartElement("Support");
                textWriter.WriteElementString("CompanyName", Support.CompanyName);
                textWriter.WriteElementString("CompanyUrl", Support.CompanyUrl);
                textWriter.WriteElementString("ProductName", Support.ProductName);
                textWriter.WriteElementString("ProductUrl", Support.ProductUrl);
                // Phone comes before Email here, the opposite of the Owner block; the loader looks
                // each one up by name.
                textWriter.WriteElementString("Phone", Support.Phone);
                textWriter.WriteElementString("Email", Support.Email);
                textWriter.WriteEndElement();

                #endregion

                #region LicenseTypes

                textWriter.WriteStartElement("LicenseTypes");
                for (int i=0; i<LicenseTypes.Count; i++)
	            {
                    LicenseType currentType = LicenseTypes[i];
                    textWriter.WriteStartElement("LicenseType");
                    textWriter.WriteAttributeString("name", currentType.Name);
                    #region Assemblies

                    textWriter.WriteStartElement("Assemblies");
                    for (int h=0; h < currentType.LicenseAssemblies.Count; h++)
                    {
                        LicenseAssembly currentAssembly = currentType.LicenseAssemblies[h];
                        textWriter.WriteStartElement("Assembly");
                        textWriter.WriteAttributeString("name", currentAssembly.Name);
                        // bool.ToString gives True or False, which bool.Parse reads back during
                        // loading.
                        textWriter.WriteAttributeString("protectAllClasses", currentAssembly.ProtectAllClasses.ToString());
                        textWriter.WriteEndElement();
                    }
                    textWriter.WriteEndElement();
                    #endregion

                    #region Checks
                    textWriter.WriteStartElement("Checks");
                    // Checks are written in list order, so reloading keeps the same order.
                    for (int j = 0; j < currentType.LicenseChecks.Count; j++)
                    {
                       LicenseCheck check = currentType.LicenseChecks[j];
                       // Each check supplies its own fragment, inserted unescaped.
                       textWriter.WriteRaw(check.ToXml());
                    }
                    textWriter.WriteEndElement();
                   #endregion

                    textWriter.WriteEndElement();
	            }
                textWriter.WriteEndElement();
                #endregion

                textWriter.WriteEndElement();
                textWriter.WriteEndDocument();

                textWriter.Flush();
                // Closing the writer before Sb is read ensures all written text is in the builder.
                textWriter.Close();

                // Reloaded into a DOM because signing works on an XmlDocument.
                XmlDoc.LoadXml(Sb.ToString());
            }

            // A null keyManager is how the template methods ask for unsigned output.
            if (keyManager != null)
            {
                keyManager.SignLicense(XmlDoc);
            }

            // Returns the OuterXml of the DOM, including the signature whenever a key manager
            // signed it.
            return XmlDoc.OuterXml;
        }

        public void CreateLicenseKey(LicenseKeyManager keyManager, Stream keyStream)
        {
            // With a null keyManager the text written here is unsigned, despite the variable's
            // name.
            string signedXml = BuildLicenseKeyXml(keyManager);
            // Disposing the writer also closes the caller's stream.
            using (StreamWriter sw = new StreamWriter(keyStream))
            {
                sw.Write(signedXml);
                sw.Flush();
            }
        }

        public void CreateLicenseKey(LicenseKeyManager keyManager, string keyPath)
        {
            string signedXml = BuildLicenseKeyXml(keyManager);
            // StreamWriter given a path creates or overwrites the file and writes UTF-8 without a
            // byte-order mark.
            using (StreamWriter sw = new StreamWriter(keyPath))
            {
                sw.Write(signedXml);
                sw.Flush();
            }
        }

        public void CreateLicenseTemplate(Stream templateStream)
        {
            // Passing null skips signing, and LoadLicenseTemplate reads such output without a
            // signature check.
            string signedXml = BuildLicenseKeyXml(null);
            using (StreamWriter sw = new StreamWriter(templateStream))
            {
                sw.Write(signedXml);
                sw.Flush();
            }
        }

        public void CreateLicenseTemplate(string templatePath)
        {
            string signedXml = BuildLicenseKeyXml(null);
            using (StreamWriter sw = new StreamWriter(templatePath))
            {
                sw.Write(signedXml);
                sw.Flush();
            }
        }

        #endregion

        #region Member Properties

        /// <summary>
        /// Holds the text given to a key constructor, or null for a license built with the
        /// parameterless constructor.
        /// </summary>
        public override string LicenseKey
        {
            get { return _LicenseKey; }
        }

        /// <summary>
        /// Holds no streams or handles of its own, so there is nothing to release.
        /// </summary>
        public override void Dispose()
        {            
        }

        public LicenseTypeCollection LicenseTypes
        {
            get 
            {
                // Created on first access, so the loader and the writer can use the collection
                // without a null check.
                if (_LicenseTypes == null)
                {
                    _LicenseTypes = new LicenseTypeCollection();
                }
                return _LicenseTypes; 
            }
        }

        public LicenseOwner Owner
        {
            get 
            {
                if (_LicenseOwner == null)
                {
                    _LicenseOwner = new LicenseOwner();
                }
                return _LicenseOwner; 
            }
        }

        public LicenseSupport Support
        {
            get 
            {
                if (_LicenseSupport == null)
                {
                    _LicenseSupport = new LicenseSupport();
                }
                return _LicenseSupport;
            }
        }

        /// <summary>
        /// True when any license type holds a TrialCheck.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                foreach (LicenseType LicType in this.LicenseTypes)
                {
                    // Finds the check by its type name as a string. The loop returns true at the
                    // first type that has a trial check, and returns false when there are no types
                    // at all.
                    if (LicType.LicenseChecks.FindCheckByType("TrialCheck").Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal static bool HasWebContext
        {
            get
            {
                // HttpContext.Current is null outside an ASP.NET request, including threads that
                // carry no request context.
                if (HttpContext.Current == null)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion
    }
}
