using System.Windows;

// Generic.xaml of this assembly holds the default styles of its own controls (ExtendedComboBox).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
