/*
 * Holds one RSA key and uses it to sign license XML documents and to verify them. A key is loaded
 * from an XML key file, from an XML string, or from an embedded resource found by assembly name
 * plus ".pubk". It can be written back out with or without its private part. SignLicense appends
 * an enveloped XML-DSig signature to the document root. IsSignatureValid first validates the
 * document against an embedded schema, then checks that single signature with the loaded key.
 * Signing needs a private key, while verification works with a public-only key.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel;

namespace Evnono.SecureLicense
{
    public class LicenseKeyManager
    {
        /// <summary>
        /// Each import replaces this provider's key in place through FromXmlString, so the last
        /// import wins.
        /// </summary>
        private RSACryptoServiceProvider _RSA = new RSACryptoServiceProvider(1024);

        #region Ctors

        public LicenseKeyManager()
        {
        }

        public LicenseKeyManager(string keyFilePath)
        {
            ImportKey(keyFilePath);
        }

        public LicenseKeyManager(Type type)
        {
            ImportKey(type);
        }
        #endregion

        public void ImportKey(Type type)
        {
            // Example: for a type in assembly "Foo.Bar", the resource sought is the first manifest
            // resource whose name ends with "Foo.Bar.pubk".
            string publicKeyFileName = type.Assembly.GetName().Name + ".pubk";
            try
            {
                // When no resource matches, the stream is null and Load fails. The catch below
                // turns that into the "not found" LicenseException.
                using (System.IO.Stream stream = GetLicenseResource(type, publicKeyFileName))
                {
                    XmlDocument keyDoc = new XmlDocument();
                    keyDoc.Load(stream);
                    // Loading through XmlDocument first rejects malformed XML before the key
                    // parameters are parsed.
                    _RSA.FromXmlString(keyDoc.OuterXml);
                }
            }
            catch (Exception ex)
            {
                throw new LicenseException(type, null, 
                    "Invalid public key or public key resource not found.", ex);
            }
        }

        private Stream GetLicenseResource(Type type, string resourceName)
        {
            foreach (string resource in type.Assembly.GetManifestResourceNames())
            {
                // Suffix match, so a resource is found whatever namespace prefix the build gave
                // it. The first match in manifest order wins.
                if (resource.EndsWith(resourceName))
                {
                    return type.Assembly.GetManifestResourceStream(resource);
                }
            }
            return null;
        }

        public void ImportKey(string keyFilePath)
        {
            // The file must hold the XML key form that ToXmlString produces, as written by
            // ExportPublicKey or ExportPrivateKey.
            using (StreamReader sr = new StreamReader(keyFilePath))
            {
                _RSA.FromXmlString(sr.ReadToEnd());
            }
        }

        public void ImportKeyXml(string xmlKey)
        {
            _RSA.FromXmlString(xmlKey);
        }

        public void ExportPublicKey(string keyFilePath)
        {
            WriteKey(keyFilePath, false);
        }

        public void ExportPrivateKey(string keyFilePath)
        {
            // A public-only key has no private parameters to write, so this stops before any file
            // is created.
            if (_RSA.PublicOnly)
            {
                throw new ApplicationException("The loaded key does not contain private key information.");
            }
            WriteKey(keyFilePath, true);            
        }

        private bool WriteKey(string keyFilePath, bool includePrivate)
        {
            bool result = false;
            try
            {
                // includePrivate decides whether the private RSA parameters appear in the XML.
                string XmlKeyValue = _RSA.ToXmlString(includePrivate);
                using (StreamWriter sw = new StreamWriter(keyFilePath))
                {
                    sw.Write(XmlKeyValue);
                }
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public bool IsSignatureValid(string signedLicenseKey)
        {
            // Every failure below throws, so the method either returns true or raises an
            // exception; callers never see false.
            bool result = false;

            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                // With no resolver, loading the license text never fetches external DTDs or
                // entities it references.
                XmlDoc.XmlResolver = null;

                //Setup the schema for validation
                XmlSchema schema = new XmlSchema();
                // The schema comes from a resource embedded in this library's own assembly, not in
                // the caller's.
                string schemaPath = "Evnono.SecureLicense.SecureLicenseSchema.xsd";
                using (Stream schemaStream = GetType().Assembly.GetManifestResourceStream(schemaPath))
                {
                    schema = XmlSchema.Read(schemaStream, null);
                    schema.Namespaces.Add("sl", "http://www.w3.org/2001/XMLSchema");
                }
                // The schema must be added before loading so that Validate below can check against
                // it.
                XmlDoc.Schemas.Add(schema);
                XmlDoc.LoadXml(signedLicenseKey);

                //Set up a event handler for the schema validation
                bool ContainsSchemaErrors = false;
                // The handler only records that an error occurred. Without a handler, Validate
                // would throw on the first error.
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

                // Runs only after the schema check has passed.
                if (!VerifyXml(XmlDoc, _RSA))
                {
                    throw new ApplicationException("License key could not be verified.");
                }
                result = true;
            }            
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public string SignLicense(string licenseKey)
        {
            string result = string.Empty;
            try
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.LoadXml(licenseKey);
                SignXml(XmlDoc, _RSA);
                // Returns the same document text with the Signature element appended to the root.
                result = XmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public void SignLicense(XmlDocument unsignedDocument)
        {
            // Changes the passed document in place; it needs a private key to be loaded.
            SignXml(unsignedDocument, _RSA);
        }

        private void SignXml(XmlDocument Doc, RSA Key)
        {
            // Check parameters
            if (Doc == null)
                throw new ArgumentException("Doc cannot be null.");
            if (Key == null)
                throw new ArgumentException("Key cannot be null.");
            SignedXml signedXml = new SignedXml(Doc);
            signedXml.SigningKey = Key;
            Reference Ref = new Reference();
            // An empty URI refers to the whole document. The enveloped transform leaves the
            // Signature element out of the digest, so appending it afterwards does not invalidate
            // the signature.
            Ref.Uri = "";
            XmlDsigEnvelopedSignatureTransform env =
                new XmlDsigEnvelopedSignatureTransform();
            Ref.AddTransform(env);

            signedXml.AddReference(Ref);
            signedXml.ComputeSignature();

            // The signature element belongs to a different owner document, so ImportNode is needed
            // before it can be appended.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            Doc.DocumentElement.AppendChild(Doc.ImportNode(xmlDigitalSignature, true));            
        }

        private bool VerifyXml(XmlDocument Doc, RSA Key)
        {
            // Check parameters
            if (Doc == null)
                throw new ArgumentException("Doc cannot be null.");
            if (Key == null)
                throw new ArgumentException("Key cannot be null.");
            // Create a new SignedXml message.
            SignedXml signedXml = new SignedXml(Doc);
            // Find the "Signature" node and create a
            // new XmlNodeList object.
            XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");
            // Throw an exception if no signature was found.
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("Verification failed: No Signature was found in the document.");
            }

            // Throw an exception if more than one signature was found.
            if (nodeList.Count >= 2)
            {
                // Exactly one element named "Signature", at any depth, is required. Zero, or two
                // or more, raise a CryptographicException, which IsSignatureValid passes on.
                throw new CryptographicException("Verification failed: More that one signature was found for the document.");
            }

            // Load the first <signature> node.
            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Check the signature and return the result.
            return signedXml.CheckSignature(Key);
        }

        public bool HasPrivateKey
        {
            // True only when the loaded key includes private parameters, which signing and
            // ExportPrivateKey need.
            get { return !_RSA.PublicOnly; }
        }

    }
}
