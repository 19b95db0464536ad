/*
 * Drives InstallShortcut.Installer through Install and Uninstall with an InstallContext made from
 * KEY=value arguments, then reads back the .url shortcut it writes. Each test gets a fresh random
 * folder under the temp path, which holds both the shortcut and the install log.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace Evnono.Tests
{
	public class InstallerTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so no two tests share this folder.
		/// </summary>
		private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		// Parameters are given as KEY=value in lower case: Mono's InstallContext keeps a leading '/' in the key and
		// lowers the whole parameter, value too.
		private void Run(bool install, params string[] args)
		{
			var installer = new InstallShortcut.Installer();
			installer.Context = new InstallContext(Path.Combine(_folder, "install.log"), args);
			if (install)
				installer.Install(new Hashtable());
			else
				installer.Uninstall(new Hashtable());
		}

		private string Shortcut(string name)
		{
			return File.ReadAllText(Path.Combine(_folder, name + ".url"));
		}

		[Fact]
		public void InstallWritesShortcutAndUninstallDeletesIt()
		{
			Run(true, "SHORTCUTFOLDER=" + _folder, "SHORTCUTNAME=viewer", "VDIR=bi", "PORT=8080");
			string text = Shortcut("viewer");
			Assert.Contains("BASEURL=http://localhost:8080/bi", text);
			// Carriage returns are stripped so the check holds for either line ending.
			Assert.Contains("[InternetShortcut]\nURL=http://localhost:8080/bi", text.Replace("\r", ""));

			Run(false, "SHORTCUTFOLDER=" + _folder, "SHORTCUTNAME=viewer");
			Assert.False(File.Exists(Path.Combine(_folder, "viewer.url")));
		}

		[Theory]
		[InlineData("PORT=80")]
		[InlineData("PORT= ")]
		public void DefaultOrBlankPortIsLeftOut(string port)
		{
			Run(true, "SHORTCUTFOLDER=" + _folder, "SHORTCUTNAME=p", "VDIR=bi", port);
			// Both port 80 and a blank port give a URL with no port part.
			Assert.Contains("URL=http://localhost/bi", Shortcut("p"));
		}

		[Fact]
		public void GivenUrlWins()
		{
			Run(true, "SHORTCUTFOLDER=" + _folder, "SHORTCUTNAME=u", "VDIR=bi", "PORT=81", "SHORTCUTURL=http://intranet.test/reports");
			Assert.Contains("URL=http://intranet.test/reports", Shortcut("u"));
			Assert.DoesNotContain("localhost", Shortcut("u"));
		}

		[Fact]
		public void MissingFolderIsLoggedNotThrown()
		{
			string missing = Path.Combine(_folder, "missing");
			Run(true, "SHORTCUTFOLDER=" + missing, "SHORTCUTNAME=m", "VDIR=bi");
			// Reaching this line shows Install returned without throwing, and the missing folder
			// is not created.
			Assert.False(Directory.Exists(missing));
		}
	}
}
