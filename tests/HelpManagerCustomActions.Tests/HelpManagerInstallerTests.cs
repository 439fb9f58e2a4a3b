/*
 * Each test drives HelpManagerInstaller against its own temporary folder, passing HelpPath and
 * name=value parameters through InstallContext, then reads the MD4HelpViewer.log left in that
 * folder. The launcher copied into the folder keeps installed catalogs in a .store file beside
 * itself, so books installed by one Run can be removed by a later Run in the same test. The
 * assertions check only that the expected log fragments occur in the given order, not the whole
 * log.
 */
namespace HelpManagerCustomActions.Tests
{
	#region Namespaces

    using System;
    using System.Collections;
    using System.Configuration.Install;
    using System.IO;
    using Xunit;

	#endregion Namespaces

	public class HelpManagerInstallerTests : IDisposable
	{
		#region Helpers

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh, unique folder and never
        /// sees another test's store or log.
        /// </summary>
        private readonly string helpPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public HelpManagerInstallerTests()
        {
            Directory.CreateDirectory(helpPath);
        }

        public void Dispose()
        {
            // The recursive delete also removes the launcher's .store file and the log written
            // during the test.
            Directory.Delete(helpPath, true);
        }

        private void AddLauncherAndContent()
        {
            // The launcher writes its .store next to its own location, so copying it here keeps
            // the catalog store inside the test folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpLibraryManagerLauncher.exe"), Path.Combine(helpPath, "HelpLibraryManagerLauncher.exe"));
            File.WriteAllText(Path.Combine(helpPath, "HelpContentSetup.msha"), "help content");
        }

        // Runs the installer as a setup does, with name=value parameters, and returns the log of the help folder.
        // Mono's InstallContext lowers the values' case, so the tests pass them in lower case.
        private string Run(bool uninstall, params string[] parameters)
        {
            string[] commandLine = new string[parameters.Length + 1];
            // HelpPath always comes first; the caller's parameters follow in the order given.
            commandLine[0] = "HelpPath=" + helpPath;
            parameters.CopyTo(commandLine, 1);

            using (HelpManagerInstaller installer = new HelpManagerInstaller { Context = new InstallContext(null, commandLine) }) {
                Hashtable state = new Hashtable();
                if (uninstall) {
                    installer.Uninstall(state);
                }
                else {
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
            // If no log was written, ReadAllText throws and the test fails.
            return File.ReadAllText(Path.Combine(helpPath, "MD4HelpViewer.log"));
        }

        private static void AssertInOrder(string log, params string[] parts)
        {
            int index = 0;
            foreach (string part in parts) {
                // The search starts where the previous match ended, so parts may not overlap or go
                // backwards: in the log "b a" with parts "a", "b", "a" is found at 2, the search
                // resumes at 3, and "b" is not found.
                int found = log.IndexOf(part, index, StringComparison.Ordinal);
                Assert.True(found >= 0, "Not found in order: " + part + "\n" + log);
                index = found + part.Length;
            }
        }

		#endregion Helpers

        [Fact]
        public void InstallForHelpViewer1RemovesOldBooksThenInstalls()
        {
            AddLauncherAndContent();

            string log = Run(false, "version=100");

            // With no store yet, the uninstall pass before the install finds nothing and gets
            // NoBooksToUninstall.
            AssertInOrder(log,
                "cmdLine= /product \"VS\" /version \"100\" /locale en-us /uninstall  /vendor \"CaltaVio Info Systems\" /mediaBookList \"Metadraw 4\" /productName \"Metadraw 4 for NET\",",
                "exit code:NoBooksToUninstall",
                "cmdLine= /product \"VS\" /version \"100\" /locale en-us /sourceMedia \"" + helpPath + "\\\\HelpContentSetup.msha\" ,",
                "exit code:NoError", "message:The operation was successful.");
        }

        [Fact]
        public void InstallForHelpViewer2RemovesOldBooksThenInstalls()
        {
            AddLauncherAndContent();

            string log = Run(false, "viewerVersion=2.2", "catalogName=visualstudio14");

            AssertInOrder(log,
                "cmdLine= /operation uninstall /viewerVersion 2.2 /catalogName visualstudio14 /locale en-us /vendor \"CaltaVio Info Systems\" /bookList \"Metadraw 4\" /productName \"Metadraw 4 for NET\" /wait 0,",
                "exit code:NoBooksToUninstall",
                "cmdLine= /operation install /viewerVersion 2.2 /catalogName visualstudio14 /locale en-us /sourceuri \"" + helpPath + "\\\\HelpContentSetup.msha\" /wait 0,",
                "exit code:NoError", "message:The operation was successful.");
        }

        [Fact]
        public void UninstallRemovesInstalledBooksOnce()
        {
            AddLauncherAndContent();
            Run(false, "viewerVersion=2.2");
            // Deleting the log drops the install's entries, so the first uninstall line matched
            // comes from the first uninstall run.
            File.Delete(Path.Combine(helpPath, "MD4HelpViewer.log"));

            Run(true, "viewerVersion=2.2");
            // The first uninstall removed the store line, so this second one matches nothing and
            // the launcher returns NoBooksToUninstall.
            string log = Run(true, "viewerVersion=2.2");

            AssertInOrder(log,
                "cmdLine= /operation uninstall /viewerVersion 2.2 /locale en-us", "exit code:NoError",
                "cmdLine= /operation uninstall /viewerVersion 2.2 /locale en-us", "exit code:NoBooksToUninstall",
                "message:The arguments passed to HLM did not result in content being uninstalled. This can occur when the content is already uninstalled.");
        }

        [Fact]
        public void UninstallWithoutLauncherLogsOthers()
        {
            // No launcher is copied here, so running it fails and the log records exit code
            // Others.
            string log = Run(true, "viewerVersion=2.2");

            AssertInOrder(log,
                "cmdLine= /operation uninstall /viewerVersion 2.2 /locale en-us /vendor \"CaltaVio Info Systems\" /bookList \"Metadraw 4\" /productName \"Metadraw 4 for NET\" /wait 0,",
                "exit code:Others", "message:Unknown error occurred.");
        }

        [Fact]
        public void ParametersOverrideTheDefaults()
        {
            AddLauncherAndContent();
            File.WriteAllText(Path.Combine(helpPath, "other.msha"), "help content");

            // The relative sourceMedia name is resolved against HelpPath, as the expected install
            // line shows.
            string log = Run(false, "version=110", "product=md", "locale=de-de", "sourceMedia=other.msha", "vendor=vendor", "bookList=book", "productName=name", "silent=1");

            AssertInOrder(log,
                "cmdLine= /silent  /product \"md\" /version \"110\" /locale de-de /uninstall  /vendor \"vendor\" /mediaBookList \"book\" /productName \"name\",",
                "cmdLine= /silent  /product \"md\" /version \"110\" /locale de-de /sourceMedia \"" + helpPath + "\\other.msha\" ,",
                "exit code:NoError");
        }
    }
}
