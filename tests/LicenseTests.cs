/*
 * Tests the Evnono.SecureLicense library by building a sample licence, writing it as an unsigned
 * template or as a key signed by a LicenseKeyManager, and loading it back. The tests cover
 * signature verification and tampering, key export and import, schema errors, the rule that
 * Validate needs every check to pass, and single checks against this machine's name, its addresses
 * and the current HttpContext host. The non-public ToXml and FromXml of LicenseCheck are reached
 * by reflection.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using Evnono.SecureLicense;
using Xunit;

namespace Evnono.Tests
{
	public class LicenseTests
	{
		private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		/// <summary>
		/// Reports design-time use, so a DesigntimeCheck that fails under a plain LicenseContext
		/// passes under this one.
		/// </summary>
		internal class DesigntimeContext : LicenseContext
		{
			public override LicenseUsageMode UsageMode { get { return LicenseUsageMode.Designtime; } }
		}

		/// <summary>
		/// Builds one licence with a single "Web" type that protects all classes of Evnono.Web, and
		/// adds the given checks in order. Tests index LicenseChecks by that order, and
		/// ProviderTests and ViewerPage reuse this method.
		/// </summary>
		internal static SecureLicense.SecureLicense Sample(params LicenseCheck[] checks)
		{
			var license = new SecureLicense.SecureLicense();
			license.Owner.FirstName = "Ada";
			license.Owner.LastName = "Lovelace";
			license.Owner.CompanyName = "Analytical";
			license.Owner.Email = "ada@example.test";
			license.Owner.Phone = "555";
			license.Support.CompanyName = "Support Co";
			license.Support.ProductName = "Viewer";
			var type = new LicenseType("Web");
			type.LicenseAssemblies.Add(new LicenseAssembly("Evnono.Web") { ProtectAllClasses = true });
			foreach (LicenseCheck check in checks)
				type.LicenseChecks.Add(check);
			license.LicenseTypes.Add(type);
			return license;
		}

		/// <summary>
		/// Writes the unsigned template to memory and decodes it as UTF-8, giving the text that
		/// LoadLicenseTemplate reads and SignLicense signs.
		/// </summary>
		internal static string Template(SecureLicense.SecureLicense license)
		{
			var stream = new MemoryStream();
			license.CreateLicenseTemplate(stream);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		private static string SignedKey(SecureLicense.SecureLicense license, LicenseKeyManager keys)
		{
			var stream = new MemoryStream();
			license.CreateLicenseKey(keys, stream);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>
		/// Exports only the public half to public.xml and loads a new manager from it, so a load
		/// that succeeds shows verification needs no private key. Each call overwrites the same
		/// file.
		/// </summary>
		private LicenseKeyManager PublicKeys(LicenseKeyManager keys)
		{
			string path = Path.Combine(_folder, "public.xml");
			keys.ExportPublicKey(path);
			return new LicenseKeyManager(path);
		}

		private static string ToXml(LicenseCheck check)
		{
			// ToXml is not public, so it is found on LicenseCheck through reflection and called on
			// the given check.
			return (string)typeof(LicenseCheck).GetMethod("ToXml", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(check, null);
		}

		private static T FromXml<T>(string xml) where T : LicenseCheck, new()
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			var check = new T();
			try
			{
				typeof(LicenseCheck).GetMethod("FromXml", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(check, new object[] { doc.DocumentElement });
			}
			catch (TargetInvocationException e)
			{
				// Rethrows the check's own exception so Assert.Throws sees its real type rather
				// than TargetInvocationException.
				throw e.InnerException;
			}
			return check;
		}

		[Fact]
		public void SignedKeyLoadsBackWithPublicKeyOnly()
		{
			var keys = new LicenseKeyManager();
			var ip = new IPAddressCheck();
			ip.ValidIPAddresses.AddRange(new[] { "192.0.2.1", "192.0.2.2" });
			var machine = new MachineNameCheck();
			machine.ValidMachineNames.Add("buildbox");
			string key = SignedKey(Sample(new TrialCheck(), ip, machine), keys);

			var loaded = new SecureLicense.SecureLicense();
			loaded.LoadLicenseKey(PublicKeys(keys), key);

			Assert.Equal("Ada", loaded.Owner.FirstName);
			Assert.Equal("ada@example.test", loaded.Owner.Email);
			Assert.Equal("Support Co", loaded.Support.CompanyName);
			Assert.Equal("Viewer", loaded.Support.ProductName);
			LicenseType type = loaded.LicenseTypes[0];
			Assert.Equal("Web", type.Name);
			Assert.Equal("Evnono.Web", type.LicenseAssemblies[0].Name);
			Assert.True(type.LicenseAssemblies[0].ProtectAllClasses);
			// Checks come back in the order they were added, each named after its type.
			Assert.Equal(new[] { "TrialCheck", "IPAddressCheck", "MachineNameCheck" }, Enumerable.Range(0, 3).Select(i => type.LicenseChecks[i].CheckName));
			Assert.Equal(new[] { "192.0.2.1", "192.0.2.2" }, ((IPAddressCheck)type.LicenseChecks[1]).ValidIPAddresses);
			Assert.Equal(new[] { "buildbox" }, ((MachineNameCheck)type.LicenseChecks[2]).ValidMachineNames);
			// True because a TrialCheck is among the checks; without one, IsTrial is false, as
			// TemplateRoundTripsWithoutSignature shows.
			Assert.True(loaded.IsTrial);
		}

		[Fact]
		public void KeyAlteredAfterSigningIsRefused()
		{
			var keys = new LicenseKeyManager();
			// Changing one name after signing leaves a signature in place that no longer matches,
			// which gives ApplicationException. A missing signature gives CryptographicException
			// instead, as the next test shows.
			string key = SignedKey(Sample(), keys).Replace("Lovelace", "Babbage");
			var e = Assert.Throws<ApplicationException>(() => new SecureLicense.SecureLicense().LoadLicenseKey(PublicKeys(keys), key));
			Assert.Equal("License key could not be verified.", e.Message);
		}

		[Fact]
		public void UnsignedKeyIsRefused()
		{
			var keys = new LicenseKeyManager();
			var e = Assert.Throws<CryptographicException>(() => new SecureLicense.SecureLicense().LoadLicenseKey(keys, Template(Sample())));
			Assert.Equal("Verification failed: No Signature was found in the document.", e.Message);
		}

		[Fact]
		public void KeyPairExportsAndImports()
		{
			var keys = new LicenseKeyManager();
			string privatePath = Path.Combine(_folder, "private.xml");
			keys.ExportPrivateKey(privatePath);
			var imported = new LicenseKeyManager(privatePath);
			Assert.True(imported.HasPrivateKey);

			LicenseKeyManager publicOnly = PublicKeys(keys);
			Assert.False(publicOnly.HasPrivateKey);
			// A manager loaded from the public key alone refuses to export a private key.
			Assert.Throws<ApplicationException>(() => publicOnly.ExportPrivateKey(Path.Combine(_folder, "none.xml")));

			// A key signed with the imported private key verifies with the exported public key.
			string key = imported.SignLicense(Template(Sample()));
			Assert.True(publicOnly.IsSignatureValid(key));
		}

		[Fact]
		public void TemplateRoundTripsWithoutSignature()
		{
			var domain = new DomainNameCheck();
			domain.ValidDomainNames.Add("example.test");
			string template = Template(Sample(new LocalMachineCheck(), new DesigntimeCheck(), domain));
			Assert.DoesNotContain("Signature", template);

			var loaded = new SecureLicense.SecureLicense();
			// LoadLicenseTemplate takes no key manager, so an unsigned document loads.
			loaded.LoadLicenseTemplate(template);
			Assert.Equal("Lovelace", loaded.Owner.LastName);
			Assert.False(loaded.IsTrial);
			// Index 2 is the DomainNameCheck, the third check passed to Sample.
			Assert.Equal(new[] { "example.test" }, ((DomainNameCheck)loaded.LicenseTypes[0].LicenseChecks[2]).ValidDomainNames);
		}

		[Theory]
		[InlineData("<Owner>", "<Stranger>")]
		[InlineData("<TrialCheck />", "<UnknownCheck />")]
		public void SchemaRefusesMissingOwnerOrUnknownCheck(string from, string to)
		{
			// Renames both the opening and the closing tag, for example <Owner> to <Stranger> and
			// </Owner> to </Stranger>. For the self-closing <TrialCheck /> only the first
			// replacement finds a match.
			string template = Template(Sample(new TrialCheck())).Replace(from, to).Replace(from.Replace("<", "</"), to.Replace("<", "</"));
			var e = Assert.Throws<ApplicationException>(() => new SecureLicense.SecureLicense().LoadLicenseTemplate(template));
			Assert.Equal("License xml document contains schema errors.", e.Message);
		}

		[Fact]
		public void ValidateNeedsEveryCheck()
		{
			var runtime = new LicenseContext();
			// A licence with no checks is valid.
			Assert.True(Sample().Validate(runtime));
			Assert.True(Sample(new TrialCheck(), new LocalMachineCheck()).Validate(runtime));

			var here = new MachineNameCheck();
			// The machine name is given in lower case and is expected to pass, so matching must
			// ignore case.
			here.ValidMachineNames.Add(Environment.MachineName.ToLower());
			var elsewhere = new MachineNameCheck();
			elsewhere.ValidMachineNames.Add("not-" + Environment.MachineName);
			Assert.True(Sample(here).Validate(runtime));
			// Every check must pass, so one matching and one non-matching machine check together
			// fail.
			Assert.False(Sample(here, elsewhere).Validate(runtime));

			Assert.False(Sample(new DesigntimeCheck()).Validate(runtime));
			Assert.True(Sample(new DesigntimeCheck()).Validate(new DesigntimeContext()));
		}

		[Fact]
		public void AddressCheckComparesThisMachinesAddresses()
		{
			var mine = new IPAddressCheck();
			// The first address that DNS gives for this machine's name.
			mine.ValidIPAddresses.Add(Dns.GetHostEntry(Environment.MachineName).AddressList[0].ToString());
			var other = new IPAddressCheck();
			other.ValidIPAddresses.Add("192.0.2.1");
			Assert.True(mine.Validate(new LicenseContext()));
			Assert.False(other.Validate(new LicenseContext()));
		}

		[Fact]
		public void DomainCheckMatchesTheRequestHostOrItsSubdomains()
		{
			var domain = new DomainNameCheck();
			// The leading dot lets subdomains match: reports.example.test passes, while
			// badexample.test, which only ends in the same letters, fails.
			domain.ValidDomainNames.Add(".example.test");
			// With no HttpContext, the check returns false rather than throwing.
			Assert.False(domain.Validate(new LicenseContext()));

			try
			{
				HttpContext.Current = new HttpContext(new HttpRequest("", "http://reports.example.test/", ""), new HttpResponse(TextWriter.Null));
				Assert.True(domain.Validate(new LicenseContext()));
				HttpContext.Current = new HttpContext(new HttpRequest("", "http://badexample.test/", ""), new HttpResponse(TextWriter.Null));
				Assert.False(domain.Validate(new LicenseContext()));
				// A check with no domain names throws a LicenseException that wraps another
				// LicenseException.
				var e = Assert.Throws<LicenseException>(() => new DomainNameCheck().Validate(new LicenseContext()));
				Assert.IsType<LicenseException>(e.InnerException);
			}
			finally
			{
				// HttpContext.Current is a static property, so it is reset even when an assertion
				// fails, which keeps it from reaching other tests.
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void EmptyMachineListIsAnError()
		{
			var e = Assert.Throws<LicenseException>(() => new MachineNameCheck().Validate(new LicenseContext()));
			// The reason is carried by the inner exception, not the outer one.
			Assert.Equal("MachineNameCheck must contain at least one machine name.", e.InnerException.Message);
		}

		[Fact]
		public void ChecksRoundTripThroughTheirXml()
		{
			var ip = new IPAddressCheck();
			ip.ValidIPAddresses.Add("192.0.2.7");
			Assert.Equal(ip.ValidIPAddresses, FromXml<IPAddressCheck>(ToXml(ip)).ValidIPAddresses);
			var domain = new DomainNameCheck();
			domain.ValidDomainNames.Add("example.test");
			Assert.Equal(domain.ValidDomainNames, FromXml<DomainNameCheck>(ToXml(domain)).ValidDomainNames);
			var machine = new MachineNameCheck();
			machine.ValidMachineNames.Add("BuildBox");
			Assert.Equal(machine.ValidMachineNames, FromXml<MachineNameCheck>(ToXml(machine)).ValidMachineNames);
			// A TrialCheck holds no data and serialises to an empty element.
			Assert.Equal("<TrialCheck />", ToXml(new TrialCheck()));
			FromXml<LocalMachineCheck>(ToXml(new LocalMachineCheck()));
			FromXml<DesigntimeCheck>(ToXml(new DesigntimeCheck()));

			// Reading an element named for another check throws ApplicationException, and an empty
			// MachineName element throws LicenseException.
			Assert.Throws<ApplicationException>(() => FromXml<TrialCheck>("<DesigntimeCheck />"));
			Assert.Throws<LicenseException>(() => FromXml<MachineNameCheck>("<MachineNameCheck><MachineName /></MachineNameCheck>"));
		}
	}
}
