// Stand-in for Microsoft's Help Library Manager launcher (HelpLibraryManagerLauncher.exe), which can't be had here.
// It checks the switches that HelpManagerInstaller passes, keeps the installed catalogs in a text store beside
// itself and exits with a HelpVwLauncherErrors code; it shows nothing and installs no help content.
namespace HelpLibraryManagerLauncher
{
	#region Namespaces

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

	#endregion Namespaces

	static class Program
	{
		#region Data

        private static readonly Dictionary<string, string> switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		#endregion Data

        #region Main

        static int Main(string[] args)
		{
            // Switches come as "/name value"; /silent and /uninstall stand alone.
            for (int i = 0; i < args.Length; i++) {
                string name = args[i].Substring(1);
                switches[name] = (name == "silent" || name == "uninstall" || i + 1 == args.Length) ? "" : args[++i];
            }

            bool isVersion1 = switches.ContainsKey("product");
            bool isUninstall = isVersion1 ? switches.ContainsKey("uninstall") : Value("operation") == "uninstall";
            if (!isVersion1 && !isUninstall && Value("operation") != "install")
                return 101; // InvalidCmdArgs

            string[] required = isVersion1
                ? (isUninstall ? new[] { "product", "version", "locale", "vendor", "mediaBookList", "productName" } : new[] { "product", "version", "locale", "sourceMedia" })
                : (isUninstall ? new[] { "viewerVersion", "locale", "vendor", "bookList", "productName" } : new[] { "viewerVersion", "locale", "sourceuri" });
            if (required.Any(name => Value(name) == ""))
                return isVersion1 ? 4 : 101; // CmdArgumentIsMissing, InvalidCmdArgs

            string catalog = string.Join("|", (isVersion1 ? new[] { "product", "version", "locale" } : new[] { "viewerVersion", "catalogName", "locale" }).Select(Value)) + "\t";
            string store = Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".store");
            List<string> lines = File.Exists(store) ? File.ReadAllLines(store).ToList() : new List<string>();

            if (isUninstall) {
                if (lines.RemoveAll(line => line.StartsWith(catalog, StringComparison.OrdinalIgnoreCase)) == 0)
                    return 200; // NoBooksToUninstall
            }
            else {
                string sourceMedia = Value(isVersion1 ? "sourceMedia" : "sourceuri");
                if (!File.Exists(sourceMedia))
                    return 120; // FailOnFetchingContentFromDisk
                lines.Add(catalog + sourceMedia);
            }

            File.WriteAllLines(store, lines);
            return 0; // NoError
		}

        private static string Value(string name)
        {
            string value;
            return switches.TryGetValue(name, out value) ? value : "";
        }

		#endregion Main
	}
}
