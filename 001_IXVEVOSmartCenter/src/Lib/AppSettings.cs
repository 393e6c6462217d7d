using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Runtime.InteropServices;
using System.Globalization;

namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// Application Info which is shared to all modules
    /// </summary>
    /// <remarks>
    /// These settings may be required by other indipendent related modules as well
    /// </remarks>
    public static class ApplicationInfo
    {
        /// <summary>
        /// "chromeless" is the string to be specified to enable chromeless mode
        /// </summary>
        public const string chromeless = "chromeless";
        /// <summary>
        /// GUID list file is the file which consists of the information regarding the applets
        /// </summary>
        public const string guidlistfile = "AppList.xml";

        /// <summary>
        /// sub directory
        /// </summary>
        public static string directory = @"MellaDor\PelnoRex\SmartCenter";
    }



    /// <summary>
    /// String Resource Loader
    /// </summary>
    /// <remarks>
    /// These settings may be required by other indipendent related modules as well
    /// </remarks>
    public class StringResourceLoader
    {
        /// <summary>
        /// DEFAULT LANGUAGE is en
        /// </summary>
        private const string DEFAULT_LANGUAGE = "en";
        /// <summary>
        /// 5 letter code for DEFAULT LANGUAGE is en-us
        /// </summary>
        private const string DEFAULT_LANGUAGE_COUNTRY = "en-us";

        /// <summary>
        /// JA  stands for Japanese
        /// </summary>
        private const string JA = "ja";

        /// <summary>
        /// Japanese
        /// </summary>
        private const string JA_JP = "ja-jp";

        /// <summary>
        /// Korean
        /// </summary>
        private const string KO = "ko";

        /// <summary>
        /// Korea
        /// </summary>
        private const string KO_KR = "ko-kr";

        /// <summary>
        /// China
        /// </summary>
        private const string ZH = "zh";

        /// <summary>
        /// China, China (CN)
        /// </summary>
        private const string ZH_CN = "zh-cn";
        /// <summary>
        /// Hong Kong (HK)
        /// </summary>
        private const string ZH_HK = "zh-hk";
        /// <summary>
        /// Taiwan, (TW)
        /// </summary>
        private const string ZH_TW = "zh-tw";

        private static string[] _stringDictionaries;


        /// <summary>
        /// Load string dictionaries
        /// </summary>
        static StringResourceLoader()
        {
            // Starts empty so lookups simply find nothing when the assembly has no ".g.resources"
            // stream.
            _stringDictionaries = new string[] { };
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
                assembly = Assembly.GetCallingAssembly();

            string resourceName = assembly.GetName().Name + ".g.resources";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (null == stream)
                    return;
                using (var reader = new System.Resources.ResourceReader(stream))
                {
                    // Keys in WPF ".g.resources" are lowercase paths to compiled BAML, for example
                    // "resources/strings/en-us.baml".
                    _stringDictionaries = (from entry in reader.Cast<DictionaryEntry>()
                                           select (String)entry.Key).ToArray().Where(str =>
                                               str.StartsWith("resources/strings/")).ToArray();
                }
            }

        }

        /// <summary>
        /// Contains dictionary
        /// </summary>
        /// <param name="dictionary">dictionary</param>
        /// <returns>true/false</returns>
        private static bool ContainsDictionary(string dictionary)
        {
            if(_stringDictionaries.Contains(dictionary, StringComparer.InvariantCultureIgnoreCase)) 
                return true;

            return false;
        }

        /// <summary>
        /// Load string dictionaries
        /// </summary>
        /// <param name="loadGarbledFile">load garbed file</param>
        /// <param name="useUICulture">use UI Culture</param>
        public static void LoadStringDictionaries(bool loadGarbledFile, bool useUICulture)
        {
            Application app = Application.Current;

            string lang = DEFAULT_LANGUAGE;
            string langCountry = DEFAULT_LANGUAGE_COUNTRY;

            // The defaults above are overwritten here, so they matter only if the call fails to
            // assign them.
            langCountry = GetLangCountryInfo(out lang, useUICulture);

            if (true == loadGarbledFile)
            {
                // The garbled dictionary replaces only the language-country choice; the language
                // and English fallbacks still apply.
                langCountry = "garbled";
            }

            string strLangPath = string.Format("resources/strings/{0}.baml", langCountry);
            string lanPath = string.Format("resources/strings/{0}.baml", lang);
            string defLanPath = string.Format("resources/strings/{0}.baml", DEFAULT_LANGUAGE);

            // Embedded dictionaries are chosen in order: full culture such as "fr-ca", then
            // language "fr", then "en"; if none exists nothing is merged.
            string dictionaryToLoad = string.Empty;
            if (ContainsDictionary(strLangPath))
            {
                dictionaryToLoad = langCountry;
            }
            else if (ContainsDictionary(lanPath))
            {
                dictionaryToLoad = lang;
            }
            else if (ContainsDictionary(defLanPath))
            {
                dictionaryToLoad = DEFAULT_LANGUAGE;
            }

            if (!string.IsNullOrEmpty(dictionaryToLoad))
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                StringBuilder uri = new StringBuilder();

                // The resource is listed as BAML but is loaded through its XAML source path, which
                // WPF maps to the compiled resource.
                uri.AppendFormat(@"\resources\strings\{0}.xaml",
                                  dictionaryToLoad);
                dictionary.Source = new Uri(uri.ToString(), UriKind.RelativeOrAbsolute);
                app.Resources.MergedDictionaries.Add(dictionary);
            }

            // Install any resources that weren't inlined in application that are dropped in the res
            // following the working folder.
            string fullPath = Assembly.GetEntryAssembly().Location;
            string strPath = Path.GetDirectoryName(fullPath);
            // The loose files in "res" are merged after the embedded dictionary, so their keys
            // override it.
            if (Directory.Exists(strPath + @"\res"))
            {
                strLangPath = strPath + string.Format(@"\res\{0}.xaml", langCountry);
                lanPath = strPath + string.Format(@"\res\{0}.xaml", lang);
                defLanPath = strPath + string.Format(@"\res\{0}.xaml", DEFAULT_LANGUAGE);

                dictionaryToLoad = string.Empty;
                if (File.Exists(strLangPath))
                {
                    dictionaryToLoad = langCountry;
                }
                else if (File.Exists(lanPath))
                {
                    dictionaryToLoad = lang;
                }
                else if (File.Exists(defLanPath))
                {
                    dictionaryToLoad = DEFAULT_LANGUAGE;
                }

                if (!string.IsNullOrEmpty(dictionaryToLoad))
                {
                    StringBuilder uri = new StringBuilder();
                    uri.AppendFormat(@"pack://siteoforigin:,,,/res/{0}.xaml",
                                      dictionaryToLoad);
                    StreamResourceInfo streamInfo = null;
                    XamlReader reader = new XamlReader();
                    Uri resourceLocater = new Uri(uri.ToString(), UriKind.RelativeOrAbsolute);
                    // siteoforigin resolves relative to the application's launch folder, which is
                    // assumed to be the folder checked with File.Exists above.
                    streamInfo = Application.GetRemoteStream(resourceLocater);
                    // LoadAsync returns as soon as the root is created; the rest of the dictionary
                    // may finish parsing on the dispatcher later.
                    ResourceDictionary resDict = (ResourceDictionary)reader.LoadAsync(streamInfo.Stream);
                    app.Resources.MergedDictionaries.Add(resDict);
                }
            }
        }

        /// <summary>
        /// Get language and country information
        /// </summary>
        /// <param name="lang">language</param>
        /// <param name="country">country info</param>
        /// <param name="useUICulture">use UI culture</param>
        /// <returns>returns string</returns>
        public static string GetLangCountryInfo(out string lang, out string country, bool useUICulture)
        {
            string langCountry = GetLangCountryInfo(out lang, useUICulture).ToLowerInvariant();
            country = string.Empty;
            if (!string.IsNullOrEmpty(langCountry))
            {
                string[] tokens = langCountry.Split(new char[] { '-' });
                // Only a two-part name gives a country; "zh-hant-tw" or a neutral "fr" leaves
                // country empty.
                if (tokens.Length == 2)
                {
                    country = tokens[1];
                }
            }
            return langCountry.ToLowerInvariant();
        }

        /// <summary>
        /// Get the language and country string
        /// </summary>
        /// <param name="lang">Language</param>
        /// <param name="useUICulture">use UI culture</param>
        /// <returns>lang and country</returns>
        public static string GetLangCountryInfo(out string lang, bool useUICulture)
        {
            try
            {
                CultureInfo currCulture = useUICulture ? CultureInfo.CurrentUICulture : CultureInfo.CurrentCulture;
                lang = currCulture.TwoLetterISOLanguageName.ToLowerInvariant();
                // Returns the full lowercase culture name, for example "ja-jp", with lang set to
                // "ja".
                return currCulture.Name.ToLowerInvariant();
            }
            catch 
            {
                lang = DEFAULT_LANGUAGE.ToLowerInvariant();
                return DEFAULT_LANGUAGE_COUNTRY.ToLowerInvariant();
            }
        }
     
        /// <summary>
        /// Is a Double Byte Character Set (DBCS) culture
        /// </summary>
        /// <param name="useUICulture">is UIC ulture</param>
        /// <returns>True/False</returns>
        public static bool IsDoubleByte(bool useUICulture)
        {
            string lang = string.Empty;
            string langCountry = string.Empty;
            langCountry = GetLangCountryInfo(out lang, useUICulture);

            // Is double byte?
            if (string.Compare(lang, KO, true, CultureInfo.InvariantCulture) == 0
                || string.Compare(lang, ZH, true, CultureInfo.InvariantCulture) == 0
                || string.Compare(lang, JA, true, CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }

            if (string.Compare(langCountry, KO_KR, true, CultureInfo.InvariantCulture) == 0
                || string.Compare(langCountry, ZH_HK, true, CultureInfo.InvariantCulture) == 0
                || string.Compare(langCountry, ZH_TW, true, CultureInfo.InvariantCulture) == 0
                || string.Compare(langCountry, ZH_CN, true, CultureInfo.InvariantCulture) == 0
                || string.Compare(langCountry, JA_JP, true, CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }

            return false;
        }

        [DllImport("kernel32.dll")]    static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll")]    static extern bool FreeLibrary(IntPtr hModule);
        [DllImport("user32.dll")]    static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer,  int nBufferMax);

        public static string GetSystemString(string strLib, uint nStringID)
        {
            // LoadString writes at most nBufferMax characters, including the terminator; an
            // unknown id or a failed load leaves an empty string.
            StringBuilder strRes = new StringBuilder(255);
            try
            {
                IntPtr hInstance = LoadLibrary(strLib);
                if (hInstance != IntPtr.Zero)
                {
                    LoadString(hInstance, nStringID, strRes, strRes.Capacity + 1);
                    FreeLibrary(hInstance);
                }
            }
            catch (Exception) { }

            return strRes.ToString();
        }
    }

}
