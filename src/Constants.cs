/*
 * Builds the fixed file locations the app uses, plus two ISBN match patterns. Per-user data such
 * as plugins, the log, the licence and the catalogue list sits in a vendor folder under the
 * roaming application-data directory. A second licence copy and both executables are resolved next
 * to the running program. All values are computed once, when the class is first used.
 */
using System;
using System.IO;

namespace SoltaRia.AEM.Domain
{
    public static class Constants
    {
        /// <summary>
        /// One capture group: 978 followed by ten more digits, each allowed one trailing hyphen or
        /// space, so "978-0-00-000000-0" and the bare form both match.
        /// </summary>
        public const string REGEX_ISBN13 = "(978[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?\\d[- ]?)";
        /// <summary>
        /// Ten separate groups with optional hyphen or space between; only the last group may also
        /// hold an X-like check letter.
        /// </summary>
        public const string REGEX_ISBN10 = @"(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?(\d)[- ]?([0-9xXХ])";

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above every field that
        /// combines onto it; placed below them, they would see null and Path.Combine would throw.
        /// </summary>
        public static string AEMDATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                 "Alfa.NetSoft",
                                                                                 "Alfa Ebooks Manager");
        public static string AEMWEBSERVER_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                                                                         "Alfa.NetSoft",
                                                                                                                         "Alfa Ebooks Manager",
                                                                                                                         "WebServer");
        public static string PLUGINS_PATH = Path.Combine(Constants.AEMDATA_PATH, "Plugins.dll");
        public static string PLUGINS_PATH_UPD = Path.Combine(Constants.AEMDATA_PATH, "Plugins.dll.upd");
        public static string PLUGINS_PATH_BCK = Path.Combine(Constants.AEMDATA_PATH, "Plugins.dll.bck");
        public static string LOG_PATH = Path.Combine(Constants.AEMDATA_PATH, "aem.log");
        public static string LICENSE_PATH = Path.Combine(Constants.AEMDATA_PATH, "aem.license");
        /// <summary>
        /// Resolved against the program's base directory, unlike LICENSE_PATH.
        /// </summary>
        public static string LOCAL_LICENSE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                                "aem.license");
        public static string KindleGen_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                                                 "kindlegen.exe");
        public static string OPDSCatalogs_PATH = Path.Combine(AEMDATA_PATH, "opds.xml"); 
        public static string AlfaReader_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                                                             "AlfaReaderInternal.exe");
    }
}
