using System;
using System.Collections.Generic;
using System.IO;

namespace ixvevo.SmartCenter.Lib
{
    /// <summary>
    /// One browser favourite: the shortcut's name and the address it opens.
    /// </summary>
    public class FavoriteWrapper
    {
        public string Name { get; set; }

        public string URL { get; set; }
    }

    /// <summary>
    /// Reads the user's browser favourites: the Internet shortcuts (.url files) in the Favorites
    /// folder and its subfolders.
    /// </summary>
    public static class Favorites
    {
        private const string UrlKey = "URL=";

        /// <summary>
        /// Each shortcut with a URL line gives one favourite named after its file; none when the
        /// folder is missing.
        /// </summary>
        public static IEnumerable<FavoriteWrapper> GetAllFavorites()
        {
            List<FavoriteWrapper> favorites = new List<FavoriteWrapper>();
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return favorites;
            }
            foreach (string file in Directory.GetFiles(folder, "*.url", SearchOption.AllDirectories))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    if (line.StartsWith(UrlKey, StringComparison.OrdinalIgnoreCase))
                    {
                        favorites.Add(new FavoriteWrapper
                        {
                            Name = Path.GetFileNameWithoutExtension(file),
                            URL = line.Substring(UrlKey.Length).Trim()
                        });
                        break;
                    }
                }
            }
            return favorites;
        }
    }
}
