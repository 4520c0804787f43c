using System.Windows;

// The default styles of the controls are in this assembly's Themes/Generic.xaml; there is no
// dictionary per Windows theme.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
