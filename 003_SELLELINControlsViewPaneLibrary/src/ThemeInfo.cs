using System.Windows;

// The default ViewPane template is in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo( ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly )]
