/*
 * Checks SecureLicenseProvider through LicenseManager.Validate on a type marked with it. With no
 * licence file present, validation fails with no inner exception; with an unsigned template in the
 * application folder, it fails for want of a public key.
 */
using System;
using System.ComponentModel;
using System.IO;
using Evnono.SecureLicense;
using Xunit;

namespace Evnono.Tests
{
	[LicenseProvider(typeof(SecureLicenseProvider))]
	public class LicensedThing
	{
	}

	public class ProviderTests
	{
		[Fact]
		public void ProviderFindsNoLicenceOrRefusesWithoutPublicKey()
		{
			var e = Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedThing), new LicensedThing()));
			Assert.Null(e.InnerException);

			var license = LicenseTests.Sample();
			// Points the licence at the test assembly so that it covers LicensedThing.
			license.LicenseTypes[0].LicenseAssemblies[0].Name = typeof(LicensedThing).Assembly.GetName().Name;
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProviderTests.lic");
			File.WriteAllText(path, LicenseTests.Template(license));
			try
			{
				e = Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedThing), new LicensedThing()));
				Assert.Equal("Invalid public key or public key resource not found.", e.Message);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
