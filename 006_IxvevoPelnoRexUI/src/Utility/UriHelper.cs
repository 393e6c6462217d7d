using System;
using System.Windows;
using System.Windows.Markup;

namespace Ixvevo.PelnoRex.UI.Utility
{
	/// <summary>
	/// A static class with methods that simplify the creation of uniform pack:// URIs.
	/// </summary>
	public static class UriHelper
	{
        /// <summary>
        /// Resolves against this utility library's assembly, not the caller's.
        /// </summary>
        public static Uri MakePackUri(string relativeFile)
        {
            return MakePackUri(typeof(UriHelper), relativeFile);
        }

        /// <summary>
        /// Convert a relative path into an absolute (pack) path, using the given type's assembly.
        /// </summary>
        /// <param name="type">Type of use to determine assembly from.</param>
        /// <param name="relativeFile">The path to convert to a fully qualified uri.</param>
        /// <returns>A fully qualified uri.</returns>
        public static Uri MakePackUri(Type type, string relativeFile)
        {
            // The display name reads like "MyLib, Version=..., Culture=...". The text before the
            // first comma is the simple name, "MyLib".
            string assembly = type.Assembly.ToString().Split(new char[] { ',' })[0];
            string uriString = "pack://application:,,,/" + assembly + ";component/" + relativeFile;
            return new Uri(uriString);
        }
	}
}
