using System.Windows;

// The framework's controls override their default style key (IdeaWindow, IdeaMdiParent, IdeaMdiChild, IdeaTextbox,
// IdeaTextBoxControl, IdeaBrowser, IdeaSelectorControl, IdeaCalendar, IdeaGridEditable): their default styles and
// templates are in this assembly's Themes/Generic.xaml. There are no per-system-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
