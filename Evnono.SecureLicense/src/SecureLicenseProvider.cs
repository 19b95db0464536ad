using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.IO;


namespace Evnono.SecureLicense
{
	/// <summary>
	/// License Provider for the secure licensing class.
	/// </summary>
	public class SecureLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Static, so the cache is shared by every provider instance in the AppDomain.
		/// </summary>
		private static readonly ServerLicenseCollector LicenseCollector = new ServerLicenseCollector();

		/// <summary>
		/// Overrides the LicenseProvider method and returns a valid SecureLicense class.
		/// </summary>
		/// <param name="context">License Context</param>
		/// <param name="type">Type of the license</param>
		/// <param name="instance">Instance of the object requesting the license</param>
		/// <param name="allowExceptions">Exceptions on error</param>
		/// <returns><see cref="SecureLicense">SecureLicensing</see></returns>
		public override License GetLicense(System.ComponentModel.LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			SecureLicense newLicense = null;

			if(context != null)
			{
				// The cache and saved keys are used only at runtime; at design time the license
				// files are always searched again.
				if(context.UsageMode == LicenseUsageMode.Runtime)
				{
					newLicense = LicenseCollector.GetLicense(type);

					if(newLicense != null)
						return newLicense;

					// A saved key is used only on a cache miss, and it is validated before it is
					// cached.
					string key = context.GetSavedLicenseKey(type, null);
					if(key != null)
					{
						newLicense = new SecureLicense(this,type,key);
						// A saved key that fails validation returns null at once; the license
						// files are not tried as a fallback.
						if(!newLicense.Validate(context))
							return null;

						LicenseCollector.AddLicense(type,newLicense);
					}
				}

				// Reached at design time, or at runtime when no key was saved.
				if(newLicense == null)
				{
					XmlDocument xml = FindLicenseData(context, type);
					if(xml == null)
						return null;

					newLicense = new SecureLicense(this,type,xml);
					if(newLicense == null || !newLicense.Validate(context))
						return null;

					// It is cached before the key is saved, so later runtime requests in this
					// AppDomain take the cache path.
					LicenseCollector.AddLicense(type, newLicense);

					if(newLicense != null)
						context.SetSavedLicenseKey(type, newLicense.LicenseKey);
				}
			}

			// Null when the context is null.
			return newLicense;
		}

		/// <summary>
		/// Gets the folders to search for license files in.
		/// </summary>
		/// <param name="context">The current licensing context.</param>
		/// <param name="type">The Type which needs the license.</param>
		/// <returns></returns>
		private StringCollection GetLicenseSearchFolders(LicenseContext context, Type type)
		{
			StringCollection sc = new StringCollection();

			if(context != null && type != null)
			{
				// The designer's type resolution service is asked first, so the component's own
				// assembly folder is searched before the application folder.
				ITypeResolutionService ts = (ITypeResolutionService)context.GetService(typeof(ITypeResolutionService));
				if(ts != null)
					sc.Add(Path.GetDirectoryName(ts.GetPathOfAssembly(type.Assembly.GetName())));
			}

			sc.Add(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory));
			// The type is dereferenced here even when null, which the check above does not guard.
			sc.Add(Path.GetDirectoryName(type.Module.FullyQualifiedName));

			return sc;
		}

		/// <summary>
		/// Checks the license file for the actual license.xml format
		/// </summary>
		/// <param name="licenseFilePath">Path to the license file</param>
		/// <param name="type">Type of the class being loaded</param>
		/// <returns></returns>
		private XmlDocument CheckLicenseFile(string licenseFilePath, Type type)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// No resolver, so external DTDs and entities in a license file are not fetched.
				doc.XmlResolver = null;
				doc.Load(licenseFilePath);

				// The document is accepted only if some Assembly entry names the requested type's
				// assembly; other license files are skipped.
				if(doc.DocumentElement.Name == "SecureLicense")
				{
					// Get the Assemblies for this LicenseType
					XmlNodeList assemblyNodes = doc.DocumentElement.SelectNodes("LicenseTypes/LicenseType/Assemblies/Assembly");
					foreach(XmlNode node in assemblyNodes)
					{
						if(node.Attributes["name"].Value == type.Assembly.GetName().Name)
							return doc;
					}
				}
			}
			catch(Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Searches the license folders for a matching license file
		/// </summary>
		/// <param name="context">License Context</param>
		/// <param name="type">Type of the class to load a license for</param>
		/// <returns></returns>
		private XmlDocument FindLicenseData(LicenseContext context, Type type)
		{
			// Get the paths to search
			StringCollection folders = GetLicenseSearchFolders(context, type);

			if(folders.Count > 0)
			{
				foreach(string path in folders)
				{
					// Subfolders are searched too; the first matching file in folder order wins.
					string[] licenseFiles = Directory.GetFiles(path, "*.lic", SearchOption.AllDirectories);
					foreach(string licenseFile in licenseFiles)
					{
						// The "*.lic" pattern can also match longer extensions, so the extension
						// is checked exactly.
						if(Path.GetExtension(licenseFile) == ".lic")
						{
							XmlDocument doc = CheckLicenseFile(licenseFile, type);
							if(doc != null)
								return doc;
						}
					}
				}
			}

			return null;
		}


		#region internal class to track created licenses
		/// <summary>
		/// Tracks created licenses.
		/// </summary>
		private sealed class ServerLicenseCollector
		{
			private IDictionary _collectedLicenses;

			/// <summary>
			/// Constructor
			/// </summary>
			public ServerLicenseCollector()
			{
				this._collectedLicenses = new HybridDictionary();
			}

			/// <summary>
			/// Adds a already licensed object to the licensing cache.
			/// </summary>
			/// <param name="objectType">Type which was licensed.</param>
			/// <param name="license">SecureLicense which was userd to license the object.</param>
			public void AddLicense(Type objectType, SecureLicense license)
			{
				if(objectType == null)
					throw new ArgumentNullException("objectType");

				if(license == null)
					throw new ArgumentNullException("license");

				// The indexer replaces any earlier license for the same type instead of throwing
				// on a duplicate.
				this._collectedLicenses[objectType] = license;
			}

			/// <summary>
			/// Gets a license for a type.
			/// </summary>
			/// <param name="objectType">Type which should be checked.</param>
			/// <returns>SecureLicense which was used to license the object or null.</returns>
			public SecureLicense GetLicense(Type objectType)
			{
				if(objectType == null)
					throw new ArgumentNullException("objectType");

				// An empty cache returns null before the lookup.
				if(this._collectedLicenses.Count == 0)
					return null;

				return (SecureLicense)this._collectedLicenses[objectType];
			}

			/// <summary>
			/// Removes a license from the licensing cache
			/// </summary>
			/// <param name="objectType">Type which should be revoked.</param>
			public void RemoveLicense(Type objectType)
			{
				if(objectType == null)
					throw new ArgumentNullException("objectType");

				this._collectedLicenses.Remove(objectType);
			}
		}

		#endregion
	}
}
