using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace ixvevo.SmartCenter.Lib {
    /// <summary>
    /// Helper class that loads string resources from an external dictionary based
    /// on the current culture.
    /// </summary>
    /// 

    public class StringResourceLoader {

        private const string DEFAULT_LANGUAGE = "en";
        private const string DEFAULT_LANGUAGE_COUNTRY = "en-us";

        private const string JA = "ja";
        private const string JA_JP = "ja-jp";
        private const string KO = "ko";
        private const string KO_KR = "ko-kr";
        private const string ZH = "zh";
        private const string ZH_CN = "zh-cn";
        private const string ZH_HK = "zh-hk";
        private const string ZH_TW = "zh-tw";

        private static string[] _stringDictionaries = new string[0];
        #region Static constructor
        /// <summary>
        /// Reads the WPF resource table "&lt;assembly&gt;.g.resources" once and keeps only the keys
        /// under "resources/strings/". If there is no entry assembly, the calling assembly is used
        /// instead. If the table is missing, the list stays empty, so every dictionary lookup below
        /// fails and only the res folder can supply strings.
        /// </summary>
        static StringResourceLoader()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }

            string resourceName = assembly.GetName().Name + ".g.resources";
            using (Stream manifestStream = assembly.GetManifestResourceStream(resourceName))
            {
                if (manifestStream == null)
                {
                    return;
                }
                using (ResourceReader reader = new ResourceReader(manifestStream))
                {
                    _stringDictionaries = reader.Cast<DictionaryEntry>()
                                                .Select(entry => (string)entry.Key)
                                                .ToArray()
                                                .Where(str => str.StartsWith("resources/strings/"))
                                                .ToArray();
                }
            }
        }

        #endregion

        static bool ContainsDictionary(string dictionary)
        {
            // Case-insensitive, so the casing of the stored resource keys does not matter.
            if (_stringDictionaries.Contains(dictionary, StringComparer.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        #region LoadStringDictionaries()
        /// <summary>
        /// Merges at most one compiled dictionary and then at most one loose dictionary from the
        /// res folder. The loose one is added later, so its keys take precedence on lookup.
        /// Application.Current and the entry assembly must both exist when this runs.
        /// </summary>
        public static void LoadStringDictionaries(bool loadGarbledFile, bool useUICulture)
        {
            Application currentApp = Application.Current;
            string lang = DEFAULT_LANGUAGE;
            string langcountry = DEFAULT_LANGUAGE_COUNTRY;
            string dictionary = string.Empty;
            langcountry = GetLangCountryInfo(out lang, useUICulture);
            // Only the language-country name is replaced. If no garbled dictionary exists, the
            // lookup still falls back to the culture's language and then to English.
            if (loadGarbledFile)
                langcountry = "garbled";

            // Attempt to load the language-specific assets for language-country, language, and
            // then the default language.  The app is supposed to only contain one of these files.

            string dictionaryLangCountry = string.Format("resources/strings/{0}.baml", langcountry);
            string dictionaryLang = string.Format("resources/strings/{0}.baml", lang);
            string dictionaryDefault = string.Format("resources/strings/{0}.baml", DEFAULT_LANGUAGE);

            // First match wins. For culture "fr-ca" the order is fr-ca.baml, fr.baml, then
            // en.baml.
            dictionary = string.Empty;
            if (ContainsDictionary(dictionaryLangCountry))
            { dictionary = langcountry; }
            else if (ContainsDictionary(dictionaryLang))
            { dictionary = lang; }
            else if (ContainsDictionary(dictionaryDefault))
            { dictionary = DEFAULT_LANGUAGE; }

            if (!string.IsNullOrEmpty(dictionary))
            {
                ResourceDictionary resDictionary = new ResourceDictionary();
                StringBuilder resDictionarySource = new StringBuilder();
                // Existence is checked against the .baml key, but the source is given as .xaml
                // because the page is compiled to BAML under that name.
                resDictionarySource.AppendFormat("\\resources\\strings\\{0}.xaml", dictionary);
                resDictionary.Source = new Uri(resDictionarySource.ToString(), UriKind.RelativeOrAbsolute);
                currentApp.Resources.MergedDictionaries.Add(resDictionary);
            }

            // if the res subfolder for custom language resources exists
            // attempt to load the customization language-specific assets for language-country, 
            // language, and then the default language.  The res folder may contain multiple xaml files.

            string entryAssemblyDirectory = System.Reflection.Assembly.GetEntryAssembly().Location;
            string modulePath = Path.GetDirectoryName(entryAssemblyDirectory);

            // Loose files next to the entry assembly let strings be customised without rebuilding.
            if (System.IO.Directory.Exists(modulePath + "\\res"))
            {
                // fqdn needed to delay bind the custom xaml
                dictionaryLangCountry = modulePath + string.Format("\\res\\{0}.xaml", langcountry);
                dictionaryLang = modulePath + string.Format("\\res\\{0}.xaml", lang);
                dictionaryDefault = modulePath + string.Format("\\res\\{0}.xaml", DEFAULT_LANGUAGE);

                dictionary = string.Empty;
                if (File.Exists(dictionaryLangCountry))
                { dictionary = langcountry; }
                else if (File.Exists(dictionaryLang))
                { dictionary = lang; }
                else if (File.Exists(dictionaryDefault))
                { dictionary = DEFAULT_LANGUAGE; }

                if (!string.IsNullOrEmpty(dictionary))
                {
                    // Use XamlReader for case that custom language is anything other than
                    // en-US. If lang_ctry folder is absent, developers can still
                    // customize applications that support en-US.

                    System.Text.StringBuilder resDictionarySource = new System.Text.StringBuilder();
                    // A siteoforigin URI resolves against the application's launch location, not
                    // against the assembly's resources.
                    resDictionarySource.AppendFormat(@"pack://siteoforigin:,,,/res/{0}.xaml", dictionary);
                    System.Windows.Resources.StreamResourceInfo streamResourceInfo = null;

                    System.Windows.Markup.XamlReader xamlReader = new System.Windows.Markup.XamlReader();
                    Uri resDictionaryUri = new Uri(resDictionarySource.ToString(), UriKind.RelativeOrAbsolute);

                    // GetRemoteStream is the key to make this work - without it
                    // only StreamResourceInfo (1st param) is needed.

                    streamResourceInfo = System.Windows.Application.GetRemoteStream(resDictionaryUri);

                    // The root element of the loose file must be a ResourceDictionary, or this
                    // cast throws.
                    ResourceDictionary resDictionary = (ResourceDictionary)(xamlReader.LoadAsync(streamResourceInfo.Stream));

                    currentApp.Resources.MergedDictionaries.Add(resDictionary);
                }
            }
        }
        #endregion
        #region GetCultureInfo()
        /// <summary>
        /// The country is set only when the lowercased culture name has exactly two parts. "en-us"
        /// gives "en" and "us", while a neutral "en" or a three-part name gives an empty country.
        /// </summary>
        public static string GetLangCountryInfo(out string lang, out string country, bool useUICulture)
        {
            string langcountry = GetLangCountryInfo(out lang, useUICulture).ToLowerInvariant();
            country = string.Empty;
            if (!string.IsNullOrEmpty(langcountry))
            {
                string[] langArray = langcountry.Split('-');
                if (langArray.Length == 2)
                    country = langArray[1];
            }
            return langcountry.ToLowerInvariant();
        }

        /// <summary>
        /// Returns the lowercased culture name and its two-letter language. Any exception while
        /// reading the culture falls back to "en" and "en-us".
        /// </summary>
        public static string GetLangCountryInfo(out string lang, bool useUICulture)
        {
            try
            {
                System.Globalization.CultureInfo ci = useUICulture ? System.Globalization.CultureInfo.CurrentUICulture : System.Globalization.CultureInfo.CurrentCulture;
                lang = ci.TwoLetterISOLanguageName.ToLowerInvariant();
                return ci.Name.ToLowerInvariant();
            }
            catch
            {
                lang = DEFAULT_LANGUAGE.ToLowerInvariant(); // default language
                return DEFAULT_LANGUAGE_COUNTRY.ToLowerInvariant(); // default language country
            }
        }

        #endregion
        #region IsDoubleByte()
        /// <summary>
        /// True when the language is ko, zh or ja, or the full name is one of the listed
        /// language-country pairs.
        /// </summary>
        public static bool IsDoubleByte(bool useUICulture)
        {
            string strLang = String.Empty;
			string strCountry = string.Empty;
			strCountry = GetLangCountryInfo(out strLang, useUICulture);
            // all double byte languages are treated the same.  
            if (((String.Compare(strLang, KO, true, System.Globalization.CultureInfo.InvariantCulture)) == 0) ||
                ((String.Compare(strLang, ZH, true, System.Globalization.CultureInfo.InvariantCulture)) == 0) ||
                ((String.Compare(strLang, JA, true, System.Globalization.CultureInfo.InvariantCulture)) == 0))
                return true;
            if (((String.Compare(strCountry, KO_KR, true, System.Globalization.CultureInfo.InvariantCulture)) == 0) ||
                ((String.Compare(strCountry, ZH_HK, true, System.Globalization.CultureInfo.InvariantCulture)) == 0) ||
                ((String.Compare(strCountry, ZH_TW, true, System.Globalization.CultureInfo.InvariantCulture)) == 0) ||
                ((String.Compare(strCountry, ZH_CN, true, System.Globalization.CultureInfo.InvariantCulture)) == 0) ||
                ((String.Compare(strCountry, JA_JP, true, System.Globalization.CultureInfo.InvariantCulture)) == 0))
                return true;
            return false;
        }

        #endregion
        #region DLLImport

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("user32.dll")]
        static extern int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);
        #endregion
        #region GetSystemString()
        /// <summary>
        /// Returns an empty string when the library cannot be loaded, the ID has no string, or a
        /// call throws. The library is freed right after the read.
        /// </summary>
        public static string GetSystemString(string strLib, uint nStringID)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(255);
            try
            {
                IntPtr hInstance = LoadLibrary(strLib);
                if (hInstance != IntPtr.Zero)
                {
                    LoadString(hInstance, nStringID, strBuilder, strBuilder.Capacity + 1);
                    FreeLibrary(hInstance);
                }

            }
            catch (System.Exception)
            {
            }

            return strBuilder.ToString();
        }


        #endregion
    }
}
