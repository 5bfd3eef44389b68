using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// Copied and pasted items are written with XamlWriter under this prefix (kmlms:DesignerItem).
[assembly: XmlnsDefinition("http://schemas.renlanor.com/kmlms", "RenlaNor")]
[assembly: XmlnsDefinition("http://schemas.renlanor.com/kmlms", "RenlaNor.Objects")]
[assembly: XmlnsPrefix("http://schemas.renlanor.com/kmlms", "kmlms")]
