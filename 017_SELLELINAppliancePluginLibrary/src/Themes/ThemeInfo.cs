using System.Windows;

// The default templates of ModeControl and BackgroundTaskControl are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
