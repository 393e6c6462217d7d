using System.Windows;

// The default styles of the library's controls and the canvas item templates are in this
// assembly's Themes/Generic.xaml; there are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
