// Does the Mac host's part without a screen: installs the platform stand-in, builds the app as
// AppDelegate does, lets the App create its window and prints the first page's title and texts.
// Usage: dotnet run --project examples/HeadlessStart [-- pl|en|de]
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using VelreLor;
using VelreLor.Stubs;

MacCatalystPlatform.Install(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelreLor"));
if (args.Length > 0) Preferences.Set("app_lang", args[0]);

var window = MacCatalystPlatform.Start(MauiProgram.CreateMauiApp());
var page = ((NavigationPage)window.Page!).CurrentPage;

Console.WriteLine(page.Title);
foreach (var element in page.GetVisualTreeDescendants())
{
    if (element is Label { Text: { Length: > 0 } text }) Console.WriteLine(text);
    else if (element is Button { Text: { Length: > 0 } caption }) Console.WriteLine($"[{caption}]");
}
foreach (var language in ((LanguagePickerViewModel)page.BindingContext).Languages)
    Console.WriteLine("- " + language.Name);
