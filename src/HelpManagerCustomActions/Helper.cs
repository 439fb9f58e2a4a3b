/*
 * Holds the fallback values the installer uses for parameters not supplied at setup. It also wraps
 * the Windows GetShortPathName call to get the short form of a path.
 */
namespace HelpManagerCustomActions
{
	#region Namespaces

	using System;
	using System.Text;
	using System.Runtime.InteropServices;	

	#endregion Namespaces

	internal class Helper
    {
		#region Type definitions

		/// <summary>
		/// Sets the capacity of the buffer handed to GetShortPathName and is also passed as its
		/// length argument.
		/// </summary>
		private const int MaxPath = 255;

        #endregion Type definitions

        #region Constant

        public const string defaultProduct = "VS";
        public const string defaultVersion = "100";
        public const string defaultViewerVersion = "2.2";
        public const string defaultLocale = "en-us";
        /// <summary>
        /// Begins with a backslash and is joined to HelpPath after another backslash when no
        /// sourceMedia parameter is given.
        /// </summary>
        public const string defaultSourceMediaOrig = "\\HelpContentSetup.msha";
        public const string defaultVendor = "CaltaVio Info Systems";
        public const string defaultBookList = "Metadraw 4";
        public const string defaultProductName = "Metadraw 4 for NET";
        /// <summary>
        /// Used by neither ProcessParametersV1 nor ProcessParametersV2; the catalog name switch
        /// comes only from the "catalogName" parameter.
        /// </summary>
        public const string defaultCatalogName = "VisualStudio14";

        #endregion Constant

        #region Extern functions

        /// <summary>
        /// KERNEL32 - The GetShortPathName function retrieves the short path form of the specified path
        /// </summary>
		[DllImport("kernel32", CharSet=CharSet.Auto)]
		public static extern int GetShortPathName
			([MarshalAs(UnmanagedType.LPTStr)] string path,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
			int shortPathLength);

        #endregion Extern functions

        #region Public functions

        /// <summary>
        /// Get Short path from a Long (Full) path. e.g: C:\Program Files -> C:\Program~1
        /// </summary>
        /// <param name="pathLong">Long path</param>
        /// <returns>The short path</returns>
        public static string GetShortPath(String pathLong)
		{
            string pathShort = null;
            // Any exception from the native call, such as a missing entry point, is caught and
            // null is returned instead of a path.
            try
            {
			    StringBuilder displayString = new StringBuilder(MaxPath);
			    GetShortPathName(pathLong, displayString, MaxPath);
			    pathShort = displayString.ToString();
            }
            catch (Exception)
            {
            }
			// The native call's return value is not examined, so the result is whatever text the
			// buffer holds after the call.
			return pathShort;
		}
        
        #endregion Public functions
    }
}
