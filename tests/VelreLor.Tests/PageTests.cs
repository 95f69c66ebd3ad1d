using System.Globalization;
using VelreLor.Stubs;
using VelreLor.Views;

namespace VelreLor.Tests;

/// <summary>
/// J1 and J2 through the pages, in the window the App creates on the platform stand-in.
/// </summary>
[Collection(TestPlatform.SessionCollection)]
public class PageTests
{
    private static NavigationPage StartApp()
    {
        TestPlatform.Install();
        Preferences.Remove("legal_acceptance_version");
        return (NavigationPage)MacCatalystPlatform.Start(MauiProgram.CreateMauiApp()).Page!;
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition());
    }

    [Fact]
    public async Task MainPage_PreviewsTheSelectedLanguageAndSavesItOnConfirm()
    {
        TestPlatform.Install();
        Preferences.Set("app_lang", "de");
        var navigation = StartApp();
        var page = (MainPage)navigation.CurrentPage;
        Assert.Equal("Sprache wählen", page.FindByName<Label>("SelectLanguage").Text);

        var languages = page.FindByName<CollectionView>("LanguageCollectionView");
        var english = ((LanguagePickerViewModel)page.BindingContext).Languages.Single(item => item.LanguageCode == "en");
        languages.SelectedItem = english;

        Assert.True(english.IsSelected);
        Assert.Equal("Choose a language", page.FindByName<Label>("SelectLanguage").Text);
        Assert.Equal("German", ((LanguagePickerViewModel)page.BindingContext).Languages.Single(item => item.LanguageCode == "de").Name);
        Assert.Equal("de", Preferences.Get("app_lang", ""));

        ((IButtonController)page.FindByName<Button>("ConfirmButton")).SendClicked();

        await WaitFor(() => navigation.CurrentPage is LegalPage);
        Assert.Equal("en", Preferences.Get("app_lang", ""));
        Assert.Equal("en", CultureInfo.CurrentUICulture.Name);
    }

    [Fact]
    public async Task LegalPage_ShowsTheSavedLanguageAndStoresAcceptanceAfterBothDocuments()
    {
        var navigation = StartApp();
        Preferences.Set("app_lang", "pl");
        var legal = new LegalPage();
        await navigation.PushAsync(legal);
        var webView = legal.FindByName<WebView>("LegalWebView");
        await WaitFor(() => webView.Source is HtmlWebViewSource);

        var html = ((HtmlWebViewSource)webView.Source).Html;
        Assert.Contains("<div id=\"content-pl\" style=\"display:block;\">", html);
        Assert.Contains("<div id=\"content-en\" style=\"display:none;\">", html);
        Assert.Contains("<div id=\"content-de\" style=\"display:none;\">", html);
        Assert.Contains("Polityka prywatności", html);

        var acceptPrivacy = legal.FindByName<Button>("AcceptPrivacyButton");
        var acceptEula = legal.FindByName<Button>("AcceptEULAButton");
        Assert.False(acceptPrivacy.IsEnabled);
        ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "scrolled:end"));
        Assert.True(acceptPrivacy.IsEnabled);

        ((IButtonController)acceptPrivacy).SendClicked();
        await WaitFor(() => ((HtmlWebViewSource)webView.Source).Html.Contains("EULA"));
        Assert.True(acceptEula.IsVisible);
        Assert.False(acceptEula.IsEnabled);
        ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "scrolled:end"));
        Assert.True(acceptEula.IsEnabled);

        ((IButtonController)acceptEula).SendClicked();
        await WaitFor(() => navigation.CurrentPage is RegistrationPage);
        Assert.Equal(LegalPage.LegalDocumentVersion, Preferences.Get("legal_acceptance_version", ""));
    }
}
