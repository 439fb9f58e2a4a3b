/*
 * Lists the exit codes the launcher process can return. RegisterHelp casts the process exit code
 * directly to this type, so an unlisted code still passes through as a bare number.
 */
namespace HelpManagerCustomActions
{
	#region Namespaces


	#endregion
	public enum HelpVwLauncherErrors
    {
        NoError = 0,
        HelpLibraryManagerNoFound = 1,
        HelpLibraryManagerAlreadyRunning = 2,
        LocalStoreNoInitialized = 3,
        CmdArgumentIsMissing = 4,
        CatalogNotInstalled = 5,
        UnknownError = 6,
        InvalidCatalogInfo = 131,
        FailOnSettingLocalStore = 140,
        InvalidHelpLocation = 150,
        FailOnSilentInstall = 401,
        NonAdminSetsLocalStoreOnSilentMode = 402,
        FailureToElevate = 100,
        InvalidCmdArgs = 101,
        FailOnFetchingOnlineContent = 110,
        FailOnFetchingContentFromDisk = 120,
        FailOnFetchingInstalledBooks = 130,
        NoBooksToUninstall = 200,
        NoBooksToInstall = 300,
        FailOnUninstall = 400,
        FailOnInstall = 500,
        FailOnMove = 600,
        FailOnUpdate = 700,
        Cancelled = 900,
        /// <summary>
        /// RegisterHelp also returns Others when the launcher cannot be started. A launcher that
        /// exits with 999 therefore looks the same as one that never started.
        /// </summary>
        Others = 999,
        ContentManagementDisabled = 1200,
        OnlineHelpPreferenceDisabled = 1201,
        // Signals that the update didn't run because another was in progress.
        UpdateAlreadyRunning = 1300
    }

}
