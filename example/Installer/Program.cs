using System;
using System.Collections;
using System.Configuration.Install;

namespace Evnono.Example.Installer
{
	/// <summary>
	/// Does a setup program's part for the InstallShortcut custom action: creates the Installer, hands it an
	/// InstallContext holding the KEY=value arguments and calls Install, or Uninstall when the first argument is /u.
	/// Usage: Evnono.Example.Installer.exe [/u] SHORTCUTFOLDER=&lt;folder&gt; SHORTCUTNAME=&lt;name&gt; [VDIR=..] [PORT=..] [SHORTCUTURL=..]
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			bool uninstall = args.Length > 0 && args[0] == "/u";
			// LogToConsole prints what the custom action logs. The rest are set one by one: InstallContext(string, string[])
			// would lower their values under Mono.
			var context = new InstallContext(null, new[] { "LogToConsole=true" });
			foreach (string arg in args)
			{
				int equals = arg.IndexOf('=');
				if (equals > 0)
					context.Parameters[arg.Substring(0, equals).TrimStart('/')] = arg.Substring(equals + 1);
			}
			var installer = new InstallShortcut.Installer { Context = context };
			if (uninstall)
				installer.Uninstall(new Hashtable());
			else
				installer.Install(new Hashtable());
		}
	}
}
