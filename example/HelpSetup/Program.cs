// Plays the setup host's part (Windows Installer through InstallUtil) for HelpManagerInstaller:
// it hands the name=value arguments to the installer's InstallContext, then calls Install and Commit,
// or Uninstall when /u is among the arguments.
namespace HelpSetup
{
	#region Namespaces

    using System.Collections;
    using System.Configuration.Install;
    using System.Linq;
    using HelpManagerCustomActions;

	#endregion Namespaces

	static class Program
	{
		static void Main(string[] args)
		{
            // InstallContext reads the name=value arguments into its Parameters. A null log path
            // means it writes no install log of its own.
            using (HelpManagerInstaller installer = new HelpManagerInstaller { Context = new InstallContext(null, args) }) {
                Hashtable state = new Hashtable();
                // The match is exact and case-sensitive, so "/U" or "-u" runs an install.
                if (args.Contains("/u")) {
                    installer.Uninstall(state);
                }
                else {
                    // Install and Commit share one state table. Uninstall gets a fresh, empty one.
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
		}
	}
}
