using System;
using System.Collections.Generic;
using System.Windows;

namespace Ixvevo.PelnoRex.UI.Model
{
    /// <summary>
    /// The category a smartlet is filed under. There is one instance per name, compared without
    /// regard to case, so categories read from settings files are the same objects as the static
    /// ones and can be compared by reference and used as dictionary keys.
    /// </summary>
    public class SmartletCategory
    {
        private static readonly Dictionary<string, SmartletCategory> _categories =
            new Dictionary<string, SmartletCategory>(StringComparer.OrdinalIgnoreCase);

        public static readonly SmartletCategory Other = FromString("Other");
        public static readonly SmartletCategory All = FromString("All");
        public static readonly SmartletCategory Graffiti = FromString("Graffiti");
        public static readonly SmartletCategory Video = FromString("Video");
        public static readonly SmartletCategory Photo = FromString("Photo");
        public static readonly SmartletCategory Note = FromString("Note");

        private string _localizedName;

        private SmartletCategory(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The invariant name, as written in settings files.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Returns the category of that name, creating it on first use.
        /// </summary>
        public static SmartletCategory FromString(string name)
        {
            lock (_categories)
            {
                SmartletCategory category;
                if (!_categories.TryGetValue(name, out category))
                {
                    category = new SmartletCategory(name);
                    _categories.Add(name, category);
                }
                return category;
            }
        }

        /// <summary>
        /// Reads the display name of every category known so far from the application's "str_"
        /// string resources (for example str_Graffiti). A category without such a string keeps
        /// showing its invariant name.
        /// </summary>
        public void PopulateLocalizedNames()
        {
            lock (_categories)
            {
                foreach (SmartletCategory category in _categories.Values)
                {
                    category._localizedName = Application.Current.TryFindResource("str_" + category.Name) as string;
                }
            }
        }

        /// <summary>
        /// The display name: the localized one once populated, otherwise the invariant name.
        /// </summary>
        public override string ToString()
        {
            return _localizedName ?? Name;
        }
    }
}
