using System.Windows;
using System.Windows.Markup;

// The default templates of the controls are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The xmlns 017's screens use for the library's controls.
[assembly: XmlnsDefinition("http://sellelin.com/ui/evriro", "SELLELIN.Controls")]
[assembly: XmlnsDefinition("http://sellelin.com/ui/evriro", "SELLELIN.CustomEffects")]
