namespace HelpManagerCustomActions
{

	#region Namespaces

    using System;
    using System.Diagnostics;    

	#endregion Namespaces

	/// <summary>Documentation for HelpVwLauncher</summary>
	public class HelpVwLauncher
	{
		#region Const

		/// <summary>
		/// The launcher executable is expected directly under AppRoot.
		/// </summary>
		const string HelpLibraryManagerLauncherExe = "HelpLibraryManagerLauncher.exe";

        #endregion Const

        #region Properties

        public string AppRoot { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// appRoot should have no trailing separator, since one is added when the executable path
        /// is built.
        /// </summary>
        public HelpVwLauncher(string appRoot) {
            AppRoot = appRoot;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// HelpVwLauncher.RegisterHelp.
        /// The function runs the help library manager launcher from the application root, passing the
        /// command line arguments that install or uninstall the local help collection.
        /// </summary>
        /// <param name="sArguments">
        ///   Specifies the command line argument settings. The argument should specify the required
        ///   switches of the help library manager launcher.
        /// </param>
        /// <returns>
        ///   <para>
        ///   The result code is a HelpVwLauncherErrors value.
        ///   Operation was successful - Zero (HelpVwLauncherErrors.NoError). Launching help library manager failed - 
        ///   The help library manager was not found in the specified path (HelpVwLauncherErrors.HelpLibraryManagerNoFound).
        ///   Launching help library manager failed - The help library manager is already running (HelpVwLauncherErrors.HelpLibraryManagerAlreadyRunning).
        ///   The help viewer is not initialized, run the help library manager first to initialize it (HelpVwLauncherErrors.LocalStoreNoInitialized).
        ///   A required command line argument is missing (HelpVwLauncherErrors.CmdArgumentIsMissing).
        ///   Cannot uninstall help content - the catalog is not installed (HelpVwLauncherErrors.CatalogNotInstalled).
        ///   An unknown error occurred in the help library manager launcher (HelpVwLauncherErrors.UnknownError).
        ///   The launcher could not be started (HelpVwLauncherErrors.Others).
        ///   </para>
        /// </returns>
        public HelpVwLauncherErrors RegisterHelp(string sArguments) {
            HelpVwLauncherErrors HelpVwLauncherErrors = HelpVwLauncherErrors.NoError;

            try {
                // Example: AppRoot "C:\App" gives "C:\App\HelpLibraryManagerLauncher.exe".
                string runFileName = string.Format(@"{0}\{1}", this.AppRoot, HelpLibraryManagerLauncherExe);

                // UseShellExecute must be false for RedirectStandardInput and CreateNoWindow to
                // take effect.
                Process p = new Process {
                    StartInfo = {
                        FileName = runFileName,
                        Arguments = sArguments,
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    }
                };

                p.Start();
                // There is no timeout, so the installer waits as long as the launcher runs.
                p.WaitForExit();
                // The exit code is cast directly, so a code missing from the enum still comes
                // through as its raw number.
                HelpVwLauncherErrors = (HelpVwLauncherErrors)p.ExitCode;
            }
            catch (Exception) {
                // Any failure to start, including a missing executable, is reported as Others
                // (999) rather than HelpLibraryManagerNoFound.
                HelpVwLauncherErrors = HelpVwLauncherErrors.Others;
            }

            return HelpVwLauncherErrors;
        }

		#endregion Public methods

    }
}
