using System;
using System.ComponentModel;
using System.IO;
using Evnono.SecureLicense;

namespace Evnono.Example.License
{
	/// <summary>
	/// How a vendor uses the licence library: makes a key pair and exports both halves, fills a licence for this
	/// example's own assembly on this machine, writes it as a template and as a signed key, then loads the key back
	/// with the public key alone and validates it; a key altered by one character is refused.
	/// Usage: Evnono.Example.License.exe &lt;folder&gt;
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			string folder = Directory.CreateDirectory(args[0]).FullName;
			string privateKey = Path.Combine(folder, "private.xml"), publicKey = Path.Combine(folder, "public.xml");
			var vendorKeys = new LicenseKeyManager();
			vendorKeys.ExportPrivateKey(privateKey);
			vendorKeys.ExportPublicKey(publicKey);

			var license = new SecureLicense.SecureLicense();
			license.Owner.FirstName = "Jane";
			license.Owner.LastName = "Doe";
			license.Owner.CompanyName = "Example Ltd";
			license.Owner.Email = "jane@example.test";
			license.Owner.Phone = "555 0100";
			license.Owner.PurchaseDate = DateTime.Today;
			license.Support.CompanyName = "Example Support";
			license.Support.CompanyUrl = "http://support.example.test";
			license.Support.ProductName = "Licence example";
			license.Support.ProductUrl = "http://support.example.test/licence";
			license.Support.Email = "help@example.test";
			license.Support.Phone = "555 0199";
			var type = new LicenseType("Example");
			type.LicenseAssemblies.Add(new LicenseAssembly(typeof(Program).Assembly.GetName().Name));
			var machine = new MachineNameCheck();
			machine.ValidMachineNames.Add(Environment.MachineName);
			type.LicenseChecks.Add(machine);
			license.LicenseTypes.Add(type);

			string template = Path.Combine(folder, "license.template.xml"), key = Path.Combine(folder, "license.key.xml");
			license.CreateLicenseTemplate(template);
			license.CreateLicenseKey(new LicenseKeyManager(privateKey), key);
			Console.WriteLine("Wrote " + privateKey + ", " + publicKey + ", " + template + " and " + key);

			var customerKeys = new LicenseKeyManager(publicKey);
			var loaded = new SecureLicense.SecureLicense();
			loaded.LoadLicenseKey(customerKeys, File.ReadAllText(key));
			Console.WriteLine("owner: " + loaded.Owner.FirstName + " " + loaded.Owner.LastName + ", " + loaded.Owner.CompanyName);
			Console.WriteLine("trial: " + loaded.IsTrial);
			Console.WriteLine("validates here: " + loaded.Validate(new LicenseContext()));

			// One character of the owner's name changed after signing.
			string altered = File.ReadAllText(key).Replace("<LastName>Doe<", "<LastName>Dow<");
			try
			{
				new SecureLicense.SecureLicense().LoadLicenseKey(customerKeys, altered);
				Console.WriteLine("altered key: accepted");
			}
			catch (ApplicationException e)
			{
				Console.WriteLine("altered key: refused (" + e.Message + ")");
			}
		}
	}
}
