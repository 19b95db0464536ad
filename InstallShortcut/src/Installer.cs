/*
 * Creates an Internet shortcut (.url file) during setup and removes it on uninstall, driven by
 * installer context parameters. Install builds the target URL, falling back to localhost with an
 * optional port and a virtual directory when none is given, then writes the file into the chosen
 * folder. Uninstall rebuilds the same path and deletes the file. Exceptions inside these steps are
 * logged rather than rethrown.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;

namespace InstallShortcut
{
	[System.ComponentModel.RunInstallerAttribute(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		public static void Main()
		{
		}
		
		public Installer()
		{
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install (stateSaver);
			
			try
			{
				string shortcutFolder = Context.Parameters["SHORTCUTFOLDER"];
				string vdir = Context.Parameters["VDIR"];
				string port = Context.Parameters["PORT"];
				// A missing SHORTCUTNAME still yields the name ".url".
				string shortcutName = Context.Parameters["SHORTCUTNAME"] + ".url";
				string shortcutURL = Context.Parameters["SHORTCUTURL"];
				String filePath = Path.Combine(shortcutFolder, shortcutName);
				
				//Check if vdir and port pass and generate urlpath.
				if (shortcutURL == null || shortcutURL.Length == 0)
				{
					shortcutURL = "http://localhost";

					if (port != null && port.Trim().Length > 0 && port != "80")
						shortcutURL += ":" + port;

					shortcutURL += "/" + vdir;
				}

				Context.LogMessage("### Creating shortcut at path: " + filePath);
				// CreateText overwrites any existing shortcut file.
				StreamWriter sw = File.CreateText(filePath);
				
				try
				{
					sw.WriteLine("[DEFAULT]");
					sw.WriteLine("BASEURL={0}", shortcutURL);
					sw.WriteLine("[InternetShortcut]");
					sw.WriteLine("URL={0}", shortcutURL);
					sw.WriteLine("Modified = ");
				} 
				catch (Exception e)
				{
					Context.LogMessage(e.Message);
				}
				finally 
				{
					sw.Close();
				}
			}
			catch (Exception e)
			{
				Context.LogMessage(e.Message);
			}
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall (savedState);

			try
			{
				// These parameters must match the ones given to Install, or the shortcut is not
				// found.
				string shortcutFolder = Context.Parameters["SHORTCUTFOLDER"];
				string shortcutName = Context.Parameters["SHORTCUTNAME"] + ".url";
				string filePath = Path.Combine(shortcutFolder, shortcutName);

				if (File.Exists(filePath))
				{
					Context.LogMessage("### Deleting shortcut at path: " + filePath);
					File.Delete(filePath);
				}
			}
			catch (Exception e)
			{
				Context.LogMessage(e.Message);
			}
		}
	}
}
