/*
 * Registers or removes help content during setup by turning the installer's context parameters
 * into command-line switches for a launcher executable in the HelpPath folder. Install and
 * Uninstall choose the switch format from whichever parameter is present: "version" selects the
 * first format and "viewerVersion" the second. ProcessParametersV1 and ProcessParametersV2 each
 * build a pair of argument strings, one to install and one to uninstall. RunLauncher starts the
 * launcher, waits for it and logs the outcome through FileLogger. It reports launcher failures in
 * the log, and for install runs in a message box, rather than throwing them into the setup.
 */
namespace HelpManagerCustomActions
{
	#region Namespaces

    using System;
    using System.ComponentModel;
    using System.Collections;
    using System.Configuration.Install;
    using System.Security.Permissions;
    using System.Text;   
    using System.Windows.Forms;
    using System.Diagnostics;

	#endregion Namespaces

	/// <summary>
	/// RunInstaller(true) lets the setup tooling find this class when the assembly runs as a custom
	/// action, so the overrides below are the entry points.
	/// </summary>
	[RunInstaller(true)]
	public class HelpManagerInstaller : Installer
	{
		#region Data

        /// <summary>
        /// Created in InitializeComponent and released in Dispose(bool); nothing is added to it
        /// here.
        /// </summary>
        private System.ComponentModel.IContainer components;

		#endregion Data

        #region Constructor, Destructor

        public HelpManagerInstaller()
		{
            InitializeComponent();
		}

		#endregion Constructor, Destructor
        #region Custom Installer methods

        /// <summary>
        /// Neither version check reads the dictionary it is given; both look only at
        /// Context.Parameters, which holds the custom action's arguments.
        /// </summary>
        public bool IsVersion1(IDictionary stateSaver) {
            return Context.Parameters["version"] != null;
        }

        /// <summary>
        /// The two checks are independent, so if both "version" and "viewerVersion" are passed,
        /// Install and Uninstall run both formats one after the other.
        /// </summary>
        public bool IsVersion2(IDictionary stateSaver) {
            return Context.Parameters["viewerVersion"] != null;
        }

        /// <summary>
        /// Builds switches for the first format, taking a default from Helper for each optional
        /// parameter that is missing.
        /// </summary>
        public void ProcessParametersV1(IDictionary stateSaver, out StringBuilder installParameters, out StringBuilder uninstallParameters) {
            string HelpPath = Context.Parameters["HelpPath"];
            string product = Context.Parameters["product"] ?? Helper.defaultProduct;
            string version = Context.Parameters["version"] ?? Helper.defaultVersion;
            string locale = Context.Parameters["locale"] ?? Helper.defaultLocale;
            // Joins HelpPath and the media name with a backslash, e.g. HelpPath C:\App with
            // sourceMedia help.msha gives C:\App\help.msha; a missing HelpPath concatenates as an
            // empty prefix.
            string sourceMedia = Context.Parameters["sourceMedia"] != null ? HelpPath + "\\" + Context.Parameters["sourceMedia"] : HelpPath + "\\" + Helper.defaultSourceMediaOrig;

            bool silent = (Context.Parameters["silent"] != null);
            // Only the presence of "silent" matters, not its value. Each switch fragment starts
            // with a space so the fragments can be appended directly.
            string SilentStr = silent ? " /silent " : "";
            string VendorStr = " /vendor \"" + (Context.Parameters["vendor"] ?? Helper.defaultVendor) + "\"";
            string BookStr = " /mediaBookList \"" + (Context.Parameters["bookList"] ?? Helper.defaultBookList) + "\"";
            string ProdNameStr = " /productName \"" + (Context.Parameters["productName"] ?? Helper.defaultProductName) + "\"";
            string productStr = string.Format(" /product \"{0}\"", product);
            string versionStr = string.Format(" /version \"{0}\"", version);
            // The locale is appended without quotes, unlike product, version and source media.
            string localeStr = " /locale " + locale;
            string sourceMediaStr = string.Format(" /sourceMedia \"{0}\" ", sourceMedia);

            installParameters = new StringBuilder();
            uninstallParameters = new StringBuilder();

            // With only HelpPath C:\App and sourceMedia help.msha given, this yields ` /product
            // "VS" /version "100" /locale en-us /sourceMedia "C:\App\help.msha" `.
            installParameters.Append(SilentStr).Append(productStr).Append(versionStr).Append(localeStr).Append(sourceMediaStr);
            // The uninstall string carries no source media; vendor, book list and product name
            // identify which books to remove.
            uninstallParameters.Append(SilentStr).Append(productStr).Append(versionStr).Append(localeStr).Append(" /uninstall ").Append(VendorStr).Append(BookStr).Append(ProdNameStr);
        }

        /// <summary>
        /// The second format uses /operation, /viewerVersion, /sourceuri, /bookList and /wait 0 in
        /// place of the first format's switches; the product and version parameters are not read.
        /// </summary>
        public void ProcessParametersV2(IDictionary stateSaver, out StringBuilder installParameters, out StringBuilder uninstallParameters) {
           
            string HelpPath = Context.Parameters["HelpPath"];
            string locale = Context.Parameters["locale"] ?? Helper.defaultLocale;
            string viewerVersion = Context.Parameters["viewerVersion"] ?? Helper.defaultViewerVersion;
            
            string sourceMedia = Context.Parameters["sourceMedia"] != null ? HelpPath + "\\" + Context.Parameters["sourceMedia"] : HelpPath + "\\" + Helper.defaultSourceMediaOrig;
            // The /catalogName switch is added only when the parameter is supplied, unquoted;
            // otherwise it contributes an empty string.
            string catalogName = Context.Parameters["catalogName"] != null ? " /catalogName " + Context.Parameters["catalogName"] : "";

            bool silent = (Context.Parameters["silent"] != null);
            string SilentStr = silent ? " /silent " : "";
            string VendorStr = " /vendor \"" + (Context.Parameters["vendor"] ?? Helper.defaultVendor) + "\"";
            string BookStr = " /bookList \"" + (Context.Parameters["bookList"] ?? Helper.defaultBookList) + "\"";
            string ProdNameStr = " /productName \"" + (Context.Parameters["productName"] ?? Helper.defaultProductName) + "\"";
                        
            string localeStr = " /locale " + locale;
            string viewerVersionStr = " /viewerVersion " + viewerVersion;
            string sourceMediaStr = string.Format(" /sourceuri \"{0}\"", sourceMedia);

            installParameters = new StringBuilder();
            uninstallParameters = new StringBuilder();

            // With HelpPath C:\App, sourceMedia help.msha and nothing else, this yields `
            // /operation install /viewerVersion 2.2 /locale en-us /sourceuri "C:\App\help.msha"
            // /wait 0`.
            installParameters.Append(" /operation install").Append(viewerVersionStr).Append(SilentStr).Append(catalogName).Append(localeStr).Append(sourceMediaStr).Append(" /wait 0");
            // Shares the viewer version, silent, catalog and locale switches with the install
            // string, then adds vendor, book list and product name to select the books to remove.
            uninstallParameters.Append(" /operation uninstall").Append(viewerVersionStr).Append(SilentStr).Append(catalogName).Append(localeStr).Append(VendorStr).Append(BookStr).Append(ProdNameStr).Append(" /wait 0");
        }
                
        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            // Base installers run before the launcher is started.
            base.Install(stateSaver);
            
            // RunLauncher does not throw and shows no message for uninstall runs. A failed
            // removal, such as NoBooksToUninstall on a first install, is therefore only logged,
            // and the install run that follows still happens.
            if (IsVersion1(stateSaver)) {
                StringBuilder installParameters = null, uninstallParameters = null;
                ProcessParametersV1(stateSaver, out installParameters, out uninstallParameters);
                string myHelpPath = Context.Parameters["HelpPath"];
                // Uninstall old books
                RunLauncher(true, uninstallParameters.ToString(), myHelpPath);
                // Install new ones
                RunLauncher(false, installParameters.ToString(), myHelpPath);
            }

            if (IsVersion2(stateSaver)) {
                StringBuilder installParameters = null, uninstallParameters = null;
                ProcessParametersV2(stateSaver, out installParameters, out uninstallParameters);
                string myHelpPath = Context.Parameters["HelpPath"];
                // Uninstall old books
                RunLauncher(true, uninstallParameters.ToString(), myHelpPath);
                // Install new ones
                RunLauncher(false, installParameters.ToString(), myHelpPath);
            }
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            // Only defers to the base class; nothing here depends on the launcher's result.
            base.Commit(savedState);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            // Only defers to the base class, so books already installed by the launcher during
            // Install are not removed on rollback.
            base.Rollback(savedState);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            // Base uninstallers run before the launcher is started.
            base.Uninstall(savedState);

            if (IsVersion1(savedState)) {

                StringBuilder installParameters = null, uninstallParameters = null;
                // Both argument strings are built, but only the uninstall string is used here.
                ProcessParametersV1(savedState, out installParameters, out uninstallParameters);

                // HelpPath is read again from this step's context, so it locates the launcher and
                // the log at uninstall time too. Without it, both paths are built from an empty
                // prefix.
                string myHelpPath = Context.Parameters["HelpPath"];
                RunLauncher(true, uninstallParameters.ToString(), myHelpPath);
            }
            
            if (IsVersion2(savedState)) {

                StringBuilder installParameters = null, uninstallParameters = null;
                ProcessParametersV2(savedState, out installParameters, out uninstallParameters);

                string myHelpPath = Context.Parameters["HelpPath"];
                RunLauncher(true, uninstallParameters.ToString(), myHelpPath);
            }
        }

        // http://code.msdn.microsoft.com/Help-Launcher-Sample-08ce567f/sourcecode?fileId=36432
        // http://code.msdn.microsoft.com/Help-Launcher-Sample-08ce567f/Thread/View.aspx?ThreadId=4207

        private void RunLauncher(bool isUninstallInProgress, string cmdLine, string myHelpPath) {
            try {
                // Records the direction, arguments and folder at the top of each logged run.
                string msg = string.Format("isUninstallInProgress = {0}, \r\n cmdLine={1}, \r\n myHelpPath={2}", isUninstallInProgress, cmdLine, myHelpPath);
                
                // FileLogger opens the log in append mode inside HelpPath. If the file cannot be
                // opened, it shows a message box, every later write is skipped, and the launcher
                // still runs.
                using (FileLogger logFile = new FileLogger(myHelpPath + "\\MD4HelpViewer.log")) {
                    logFile.WriteStartMarker(isUninstallInProgress ? "Metadraw 4 Help - Uninstallation" : "Metadraw 4 Help - Installation");
                    logFile.Write(msg);

                    HelpVwLauncher helpLauncher = new HelpVwLauncher(myHelpPath);

                    // Blocks until the launcher exits. Its exit code is cast straight to
                    // HelpVwLauncherErrors, and a failure to start the process comes back as
                    // Others.
                    HelpVwLauncherErrors ret_val = helpLauncher.RegisterHelp(cmdLine);
                                    
                    // An exit code without a named member is formatted as its plain number, e.g.
                    // "exit code:42".
                    logFile.Write(string.Format("RegisterHelp -> exit code:{0}", ret_val));

                    string strErrMsg = "";
                    // Exit codes without a case here leave the message empty, so only the
                    // preceding line records them.
                    switch (ret_val)
                    {
                        case (HelpVwLauncherErrors.NoError):
                            strErrMsg = "The operation was successful.";
                            break;
                        case (HelpVwLauncherErrors.HelpLibraryManagerNoFound):
                            strErrMsg = "The Help Library Manager was not found. It probably needs to be installed.";
                            break;
                        case (HelpVwLauncherErrors.HelpLibraryManagerAlreadyRunning):
                            strErrMsg = "The Help Library Manager is already running. It needs to be closed first.";
                            break;
                        case (HelpVwLauncherErrors.LocalStoreNoInitialized):
                            strErrMsg = "The local store is not initialized. Run the Help Library Manager to initialize it on first time use.";
                            break;
                        case (HelpVwLauncherErrors.CmdArgumentIsMissing):
                            strErrMsg = "A required command line argument is missing.";
                            break;
                        case (HelpVwLauncherErrors.CatalogNotInstalled):
                            strErrMsg = "The catalog identified by the product and version values is not installed and there wasn't enough information to create it.";
                            break;
                        case (HelpVwLauncherErrors.UnknownError):
                            strErrMsg = "An unknown error occurred in the Help Library Manager launcher.";
                            break;
                        // Added in version 2.
                        case (HelpVwLauncherErrors.InvalidCmdArgs):
                            strErrMsg = "One or more command line arguments was missing or invalid.";
                            break;
                        case (HelpVwLauncherErrors.InvalidCatalogInfo):
                            strErrMsg = "Files required to install content for a new product were invalid.";
                            break;
                        case (HelpVwLauncherErrors.FailOnSettingLocalStore):
                            strErrMsg = "The path specified for the /content switch is invalid.";
                            break;
                        case (HelpVwLauncherErrors.InvalidHelpLocation):
                            strErrMsg = "The local content store is in an invalid state. This error occurs when the directory permissions do not allow writing, or a required file is missing from the directory.";
                            break;
                        case (HelpVwLauncherErrors.NoBooksToUninstall):
                            strErrMsg = "The arguments passed to HLM did not result in content being uninstalled. This can occur when the content is already uninstalled.";
                            break;
                        case (HelpVwLauncherErrors.FailOnSilentInstall):
                            strErrMsg = "The installation of content failed. Detailed information can be found in the event log and in the installation log.";
                            break;
                        case (HelpVwLauncherErrors.NonAdminSetsLocalStoreOnSilentMode):
                            strErrMsg = "Non-admin user is trying to initialize the store using /silent switch.";
                            break;


                        case (HelpVwLauncherErrors.FailOnFetchingInstalledBooks):
                            strErrMsg = "Fail on fetching installed books.";
                            break;
                        case (HelpVwLauncherErrors.FailOnFetchingOnlineContent):
                            strErrMsg = "Fail on fetching online content.";
                            break;
                        case (HelpVwLauncherErrors.FailOnFetchingContentFromDisk):
                            strErrMsg = "Fail on fetching content from disk.";
                            break;
                        case (HelpVwLauncherErrors.NoBooksToInstall):
                            strErrMsg = "The arguments passed to HLM did not result in content being installed. This can occur when the content is already installed.";
                            break;
                        case (HelpVwLauncherErrors.FailOnUninstall):
                            strErrMsg = "Fail on uninstall.";
                            break;
                        case (HelpVwLauncherErrors.FailOnInstall):
                            strErrMsg = "Fail on install.";
                            break;
                        case (HelpVwLauncherErrors.FailOnMove):
                            strErrMsg = "Fail on move.";
                            break;       
                        case (HelpVwLauncherErrors.FailOnUpdate):
                            strErrMsg = "Fail on update.";
                            break;
                        case (HelpVwLauncherErrors.FailureToElevate):
                            strErrMsg = "Non-admin user is trying to initialize the store using /silent switch.";
                            break;
                        case (HelpVwLauncherErrors.Cancelled):
                            strErrMsg = "Cancelled.";
                            break;
                        case (HelpVwLauncherErrors.UpdateAlreadyRunning):
                            strErrMsg = "Signals that the update didn't run because another was in progress.";
                            break;                        

                        case (HelpVwLauncherErrors.Others):
                            strErrMsg = "Unknown error occurred.";
                            break;
                        case (HelpVwLauncherErrors.ContentManagementDisabled):
                            strErrMsg = "Content management disabled.";
                            break;
                        case (HelpVwLauncherErrors.OnlineHelpPreferenceDisabled):
                            strErrMsg = "Online help preference disabled.";
                            break;
                            
                    }

                    logFile.Write(string.Format("RegisterHelp -> message:{0}", strErrMsg));

                    // Only install runs that return anything other than NoError interrupt the
                    // user. The dialog is informational, and the setup continues after OK.
                    if (!isUninstallInProgress && ret_val != HelpVwLauncherErrors.NoError) {
                        string strTempLabel = "Unable to install/uninstall Metadraw.NET 4 Help. \r\n See 'MD4HelpViewer.log' file for details.";
                        MessageBox.Show(strTempLabel, "HelpViewer Register/Unregister", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    logFile.WriteStopMarker(isUninstallInProgress ? "Metadraw 4 Help - Uninstallation" : "Metadraw 4 Help - Installation");
                    // A blank line separates consecutive runs in the appended log.
                    logFile.Write(" ");
                }
            }
            catch (Exception ex) {
                // This fallback log uses a bare file name, so it is written to the process's
                // current directory rather than HelpPath. The exception is not rethrown, so the
                // setup step continues.
                FileLogger logFile = new FileLogger("MD4HelpViewer.log");
                try {
                    logFile.WriteStartMarker("Metadraw 4 Help - Exception");
                    logFile.Write(string.Format("Exception: message{0} : StackTrace{1}", ex.Message, ex.StackTrace));
                    logFile.WriteStopMarker("Metadraw 4 Help - Exception");
                }
                finally {
                    // Disposing in finally flushes and closes the stream even if one of the writes
                    // throws.
                    logFile.Dispose();
                }
            }
        }
        #endregion Custom Installer methods

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}

		#endregion Overrides
    }

    #region FileLogger

    /// <summary>
    /// Wraps an append-mode StreamWriter. When opening fails, the writer stays null and every
    /// method turns into a no-op, so callers never have to check whether logging is available.
    /// </summary>
    class FileLogger : IDisposable
    {
        private readonly System.IO.StreamWriter _logFile;

        public FileLogger(string fileName)
        {
            try
            {
                // Passing true appends, so repeated install and uninstall runs accumulate in one
                // file.
                _logFile = new System.IO.StreamWriter(fileName, true);
            }
            catch (Exception ex) {
                string strTempLabel = string.Format("fileName = {0}, \n\rException = {1}", fileName, ex.ToString());
                // This is the only signal that logging is unavailable; the constructor itself does
                // not throw.
                MessageBox.Show(strTempLabel, "HelpViewer Register/Unregister", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);            
            }
        }

        public void WriteStartMarker(string markerName)
        {
            if (_logFile != null)
            {
                _logFile.WriteLine(string.Format(" --------- {0} --------- ", markerName));
                // The date and time are written in the current culture's long formats, using local
                // time.
                _logFile.WriteLine(string.Format(" --- started on {0} {1} --- ", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString()));
            }
        }

        public void WriteStopMarker(string markerName)
        {
            if (_logFile != null)
            {
                // The time is read once so that the date and time parts of the stop marker come
                // from the same instant.
                DateTime finish = DateTime.Now;

                _logFile.WriteLine(string.Format(" --------- {0} --------- ", markerName));
                _logFile.WriteLine(string.Format(" --- finished on {0} {1} --- ", finish.ToLongDateString(), finish.ToLongTimeString()));
            }
        }

        public void Write(string textToWrite)
        {
            if (_logFile != null)
            {
                _logFile.WriteLine(textToWrite);
            }
        }

        public void Dispose()
        {
            if (_logFile != null)
            {
                // Flushes the buffered lines before the stream is closed.
                _logFile.Flush();
                _logFile.Dispose();
            }
        }
    }

    #endregion FileLogger
}
