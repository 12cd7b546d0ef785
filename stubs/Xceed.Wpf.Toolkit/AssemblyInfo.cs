// Stand-in for the Xceed WPF Toolkit assembly: maps its XAML namespace and names the theme
// dictionary (Themes/Generic.xaml) that holds the default looks of the stand-in controls.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
