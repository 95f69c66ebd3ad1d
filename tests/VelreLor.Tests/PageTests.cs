/*
 * Drives the app's pages end to end through their named controls. StartApp installs the platform,
 * clears the stored legal acceptance and any recorded alerts, builds a fresh MauiApp and can
 * re-point its HttpClient; each test then pushes or reaches a page. Click and Alert both rest on
 * WaitFor. Click waits for a button to be enabled before clicking it, and Alert waits for a
 * message and then dequeues the oldest recorded alert, so expected alerts must be taken in the
 * order they appear. Answers to confirm dialogs are queued in AlertAnswers before the click that
 * raises them.
 */
using System.Globalization;
using System.Net;
using VelreLor.Resources.Strings;
using VelreLor.Services;
using VelreLor.Stubs;
using VelreLor.Stubs.Server;
using VelreLor.Views;

namespace VelreLor.Tests;

/// <summary>
/// J1-J12 through the pages, in the window the App creates on the platform stand-in, with the
/// app's HttpClient pointed at the server stand-in and the alerts answered as each test says.
/// </summary>
[Collection(TestPlatform.SessionCollection)]
public sealed class PageTests : IDisposable
{
    /// <summary>
    /// The factory image next to the test assembly; the connecting-page test gives it to
    /// StandInServer to serve as release 1.1.0.
    /// </summary>
    private static readonly string FactoryFirmware = Path.Combine(AppContext.BaseDirectory, "Firmware", "firmware.bin");
    /// <summary>
    /// xUnit creates one instance per test, so each fact gets its own folder; the connecting-page
    /// test also builds its device path from this folder's name.
    /// </summary>
    private readonly string _folder = TestPlatform.NewFolder();

    /// <summary>
    /// Deleting the flash files as well matters because the connecting-page test names its serial
    /// devices after this folder.
    /// </summary>
    public void Dispose() => TestPlatform.DeleteFolderAndFlash(_folder);

    /// <summary>
    /// The cast assumes the app's root page is a NavigationPage; a null address keeps the address
    /// MauiProgram configured.
    /// </summary>
    private static NavigationPage StartApp(Uri? apiBaseAddress = null)
    {
        TestPlatform.Install();
        // Removing the key makes every start begin without legal acceptance, whatever an earlier
        // test stored.
        Preferences.Remove("legal_acceptance_version");
        // Without clearing, alerts left by an earlier test could satisfy this test's Alert and
        // WaitFor checks.
        MacCatalystPlatform.Alerts.Clear();
        var window = MacCatalystPlatform.Start(MauiProgram.CreateMauiApp());
        // The address is set after the app is built, so it overrides the one MauiProgram gave the
        // client.
        if (apiBaseAddress is not null) Services.GetRequiredService<HttpClient>().BaseAddress = apiBaseAddress;
        return (NavigationPage)window.Page!;
    }

    /// <summary>MauiProgram's services, where the pages take them from.</summary>
    private static IServiceProvider Services => Application.Current!.Handler!.MauiContext!.Services;

    /// <summary>Clicks the button once it is enabled, as a person waits for a running operation to end.</summary>
    private static async Task Click(Page page, string name)
    {
        var button = page.FindByName<Button>(name);
        // A button that is disabled during a running operation is clicked only once that operation
        // ends; if it stays disabled through the whole wait, WaitFor fails the test.
        await WaitFor(() => button.IsEnabled);
        ((IButtonController)button).SendClicked();
    }

    /// <summary>Waits for an alert with that message and takes it off the record.</summary>
    private static async Task Alert(string message)
    {
        // A match anywhere in the queue ends the wait, but TryDequeue takes the oldest alert, so
        // the Equal check fails if another alert is still ahead of the expected one.
        await WaitFor(() => MacCatalystPlatform.Alerts.Any(alert => alert.Message == message));
        Assert.True(MacCatalystPlatform.Alerts.TryDequeue(out var shown));
        Assert.Equal(message, shown.Message);
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        // This makes at most 200 tries with 25 ms between them, about five seconds in all. The
        // check after the loop lets a condition that turns true on the last delay pass, and fails
        // the test if it never does.
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition());
    }

    [Fact]
    public async Task MainPage_PreviewsTheSelectedLanguageAndSavesItOnConfirm()
    {
        // Preferences need the platform installed, so it is installed here before the language is
        // saved ahead of app start.
        TestPlatform.Install();
        // German is saved before the app starts, so the main page opens in German, as the first
        // assertion expects.
        Preferences.Set("app_lang", "de");
        var navigation = StartApp();
        var page = (MainPage)navigation.CurrentPage;
        Assert.Equal("Sprache wählen", page.FindByName<Label>("SelectLanguage").Text);

        var languages = page.FindByName<CollectionView>("LanguageCollectionView");
        var english = ((LanguagePickerViewModel)page.BindingContext).Languages.Single(item => item.LanguageCode == "en");
        // Selecting an item only previews it. The label turns English and the German entry's name
        // is shown in English, while app_lang keeps de until Confirm.
        languages.SelectedItem = english;

        Assert.True(english.IsSelected);
        Assert.Equal("Choose a language", page.FindByName<Label>("SelectLanguage").Text);
        Assert.Equal("German", ((LanguagePickerViewModel)page.BindingContext).Languages.Single(item => item.LanguageCode == "de").Name);
        Assert.Equal("de", Preferences.Get("app_lang", ""));

        ((IButtonController)page.FindByName<Button>("ConfirmButton")).SendClicked();

        // Confirm moves on to the legal page, and only after that are app_lang and
        // CurrentUICulture expected to be en.
        await WaitFor(() => navigation.CurrentPage is LegalPage);
        Assert.Equal("en", Preferences.Get("app_lang", ""));
        Assert.Equal("en", CultureInfo.CurrentUICulture.Name);
    }

    [Fact]
    public async Task LegalPage_ShowsTheSavedLanguageAndStoresAcceptanceAfterBothDocuments()
    {
        var navigation = StartApp();
        // The language is set after the app starts, so the LegalPage built next reads pl rather
        // than the start-up language.
        Preferences.Set("app_lang", "pl");
        var legal = new LegalPage();
        await navigation.PushAsync(legal);
        var webView = legal.FindByName<WebView>("LegalWebView");
        // The HTML source is not there right after the push, so the test waits for it before
        // reading it.
        await WaitFor(() => webView.Source is HtmlWebViewSource);

        var html = ((HtmlWebViewSource)webView.Source).Html;
        // All three language blocks are in the page, but only the saved language's block is
        // displayed.
        Assert.Contains("<div id=\"content-pl\" style=\"display:block;\">", html);
        Assert.Contains("<div id=\"content-en\" style=\"display:none;\">", html);
        Assert.Contains("<div id=\"content-de\" style=\"display:none;\">", html);
        Assert.Contains("Polityka prywatności", html);

        var acceptPrivacy = legal.FindByName<Button>("AcceptPrivacyButton");
        var acceptEula = legal.FindByName<Button>("AcceptEULAButton");
        // A navigation to scrolled:end tells the page that the document reached its bottom, and
        // the accept button stays disabled until it arrives.
        Assert.False(acceptPrivacy.IsEnabled);
        ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "scrolled:end"));
        Assert.True(acceptPrivacy.IsEnabled);

        ((IButtonController)acceptPrivacy).SendClicked();
        // Accepting privacy swaps the content to the EULA. Its button starts visible but disabled
        // and needs its own scroll to the end.
        await WaitFor(() => ((HtmlWebViewSource)webView.Source).Html.Contains("EULA"));
        Assert.True(acceptEula.IsVisible);
        Assert.False(acceptEula.IsEnabled);
        ((IWebViewController)webView).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "scrolled:end"));
        Assert.True(acceptEula.IsEnabled);

        ((IButtonController)acceptEula).SendClicked();
        // Accepting both documents moves on to registration and stores LegalDocumentVersion under
        // the key StartApp clears.
        await WaitFor(() => navigation.CurrentPage is RegistrationPage);
        Assert.Equal(LegalPage.LegalDocumentVersion, Preferences.Get("legal_acceptance_version", ""));
    }

    [Fact]
    public async Task RegistrationPage_UnreachableServerBlankFieldAndWrongCodeAreShownAndTheRightCodeMovesOn()
    {
        // FreePort returns a loopback port that nothing listens on, so sends fail to connect until
        // a listener is started on this same port.
        var port = TestPlatform.FreePort();
        var navigation = StartApp(new Uri($"http://127.0.0.1:{port}/api/"));
        var page = new RegistrationPage(languageConfirmed: true, legalAccepted: true);
        await navigation.PushAsync(page);
        // The address is in mixed case, and verified_email is later expected to hold it exactly as
        // typed.
        var email = $"Owner.{Guid.NewGuid():N}@Example.com";
        page.FindByName<Entry>("EmailAddress").Text = email;

        await Click(page, "SendActivationCode");
        // With the name still blank, the expected alert is the entry error rather than a
        // connection failure.
        await Alert(Lang.EntryError);

        page.FindByName<Entry>("NameOrCompany").Text = "Grill Owner";
        await Click(page, "SendActivationCode");
        // Now both fields are filled but nothing listens on the port, so the send fails to
        // connect.
        await Alert(Lang.FailedConnect);

        // A page that answers 200 with HTML, as a network's sign-in page does, is an invalid response.
        var portal = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        // The listener answers every request on the port, whatever its path, with the default 200
        // status and an HTML body.
        portal.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await portal.GetContextAsync();
                context.Response.OutputStream.Write("<html>Sign in to this network</html>"u8);
                context.Response.Close();
            }
        });
        await Click(page, "SendActivationCode");
        await Alert("The server returned an invalid response.");
        // The API client is called directly too, to check that the same HTML reply maps to the
        // invalid_response code on verification.
        Assert.Equal("invalid_response", (await Services.GetRequiredService<IVelreLorApiClient>().VerifyCodeAsync(email, "123456", default)).ErrorCode);
        // Closing the listener frees the port before StandInServer binds it.
        portal.Close();

        // The server takes the same port, so the page's next send reaches it without any change to
        // the client's address.
        await using var server = await StandInServer.StartAsync(FactoryFirmware, "1.1.0", port);
        await Click(page, "SendActivationCode");
        await Alert(Lang.SendSuccess);
        Assert.True(page.FindByName<Entry>("CodeEntry").IsVisible);

        var code = server.LastCode(email)!;
        // LastCode is the code the server issued for this address. Adding one modulo 1,000,000 and
        // padding to six digits gives a different six-digit code: 004217 becomes 004218, and
        // 999999 wraps to 000000.
        page.FindByName<Entry>("CodeEntry").Text = ((int.Parse(code) + 1) % 1_000_000).ToString("D6");
        await Click(page, "VerifyCodeButton");
        await Alert(Lang.CodeExpired);

        page.FindByName<Entry>("CodeEntry").Text = code;
        await Click(page, "VerifyCodeButton");
        await Alert(Lang.CodeCorrect);
        await WaitFor(() => navigation.CurrentPage is ConnectingPage);
        // Verification stores the address as typed and is expected to leave the debug session key
        // unwritten.
        Assert.Equal(email, Preferences.Get("verified_email", ""));
        Assert.False(Preferences.ContainsKey("velrelor_debug_app_session_v1"));
        // The page is popped before the server is disposed at the end of the method.
        await navigation.PopAsync();
    }

    [Fact]
    public async Task ConnectingPage_ChecksBacksUpDownloadsFlashesImportsExportsDeletesAndCopiesTheDiagnostic()
    {
        // The device name ends in this test's folder name, so it is unique to the test and its
        // flash files are found by the cleanup in Dispose.
        var device = "/dev/cu.usbserial-" + Path.GetFileName(_folder);
        File.WriteAllText(device, "");
        await using var server = await StandInServer.StartAsync(FactoryFirmware, "1.1.0");
        var navigation = StartApp(server.BaseAddress);
        var api = Services.GetRequiredService<IVelreLorApiClient>();
        var email = $"owner.{Guid.NewGuid():N}@example.com";
        // A report an earlier run could not send (no valid token yet) waits in the queue.
        await Services.GetRequiredService<IUploadReportQueue>().EnqueueAndFlushAsync(email, "24:0a:c4:00:00:01", "0.9.0", default);
        Assert.True((await api.RegisterAsync("Owner", email, "en", "pl", false, "n1", "2.0", "p2", default)).IsSuccess);
        // Registering and verifying before the page opens gives the session what the queued report
        // needs to be sent.
        Assert.True((await api.VerifyCodeAsync(email, server.LastCode(email)!, default)).IsSuccess);
        var page = new ConnectingPage("Owner", email);
        await navigation.PushAsync(page);
        var devices = page.FindByName<Picker>("DevicePicker");
        var firmware = page.FindByName<Picker>("FirmwarePicker");
        try
        {
            // Opening the page is expected to flush the queued report and to list the created
            // device. Items are matched by suffix because an entry may carry more than the path.
            await WaitFor(() => server.Reports.Count == 1 && devices.Items.Any(item => item.EndsWith(device)));
            Assert.Equal(("24:0a:c4:00:00:01", "0.9.0"), (server.Reports[0].MacAddress, server.Reports[0].FirmwareVersion));
            devices.SelectedIndex = devices.Items.IndexOf(devices.Items.Single(item => item.EndsWith(device)));
            await Click(page, "CheckConnectionButton");
            await WaitFor(() => page.FindByName<Label>("ConnectionStatusLabel").Text == "Ready");
            Assert.True(page.FindByName<Label>("MacLabel").IsVisible);
            Assert.Equal($"{Lang.FlashSizeLabel} 4 MB", page.FindByName<Label>("FlashSizeLabel").Text);
            // Only the masked tail of the MAC is checked, with its last three bytes shown as XX.
            Assert.EndsWith(":XX:XX:XX", page.FindByName<Label>("MacLabel").Text);

            var packages = firmware.Items.Count;
            await Click(page, "DownloadButton");
            await WaitFor(() => MacCatalystPlatform.Alerts.Any(alert => alert.Title == Lang.Success));
            Assert.True(MacCatalystPlatform.Alerts.TryDequeue(out _));
            // The first download gets a newer release, so the firmware picker gains exactly one
            // package.
            Assert.Equal(packages + 1, firmware.Items.Count);

            // Cancel also stops the device watch; a port plugged in after it is listed once the scan is retried.
            await Click(page, "DownloadButton");
            // The second download is cancelled while it runs, so Cancel must be visible at this
            // point.
            var cancel = page.FindByName<Button>("CancelButton");
            Assert.True(cancel.IsVisible);
            ((IButtonController)cancel).SendClicked();
            await Alert("The operation was cancelled.");
            // The second device is created only after the cancel, so it can appear only through
            // the retried scan.
            File.WriteAllText(device + "-2", "");
            await Click(page, "RetryScanButton");
            await WaitFor(() => devices.Items.Any(item => item.EndsWith(device + "-2")));

            await Click(page, "BackendFirmwareButton");
            await Alert(Lang.CurrentFirmwareDownloaded);
            // Fetching the server's current firmware selects the 1.1.0 package in the picker.
            Assert.Contains("1.1.0", firmware.Items[firmware.SelectedIndex]);

            // This answers yes to the disconnect warning that the upload raises, so flashing goes
            // ahead. Afterwards a second report carries the flashed version.
            MacCatalystPlatform.AlertAnswers.Enqueue(true);
            await Click(page, "UploadButton");
            await Alert(Lang.DisconnectWarning);
            await WaitFor(() => page.FindByName<Label>("UploadSuccess").IsVisible && server.Reports.Count == 2);
            Assert.Equal("1.1.0", server.Reports[1].FirmwareVersion);

            var candidate = Path.Combine(_folder, "custom.bin");
            // The 4096 bytes repeat the values 0 to 255, and MacCatalystPlatform hands the file
            // out as the next picked file.
            File.WriteAllBytes(candidate, Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray());
            MacCatalystPlatform.NextPickedFile = candidate;
            await Click(page, "ImportButton");
            await WaitFor(() => MacCatalystPlatform.Alerts.Any(alert => alert.Title == Lang.Success));
            Assert.True(MacCatalystPlatform.Alerts.TryDequeue(out var imported));
            // The import alert names the imported package, which is now the selected picker item.
            Assert.Contains(firmware.Items[firmware.SelectedIndex], imported.Message);

            await Click(page, "ExportButton");
            Assert.True(MacCatalystPlatform.SharedFiles.TryDequeue(out var shared));
            // Export puts one file in the share queue, and its bytes must equal the imported
            // file's.
            Assert.Equal(File.ReadAllBytes(candidate), File.ReadAllBytes(shared));

            var listed = firmware.Items.Count;
            // Answering no to the deletion prompt keeps the file; the prompt text names the
            // selected package.
            MacCatalystPlatform.AlertAnswers.Enqueue(false);
            await Click(page, "DeleteFirmwareButton");
            await Alert(string.Format(Lang.ConfirmFileDeletionTemplate, firmware.Items[firmware.SelectedIndex]));
            Assert.True(File.Exists(shared));
            MacCatalystPlatform.AlertAnswers.Enqueue(true);
            await Click(page, "DeleteFirmwareButton");
            await WaitFor(() => firmware.Items.Count == listed - 1);
            // Answering yes removes one picker entry and the exported file, which shows that the
            // shared path was the stored package itself.
            Assert.False(File.Exists(shared));

            // With both ports unplugged none is listed, and a typed port is checked instead.
            File.Delete(device);
            File.Delete(device + "-2");
            // The device watch drops both ports once their files are gone. A check of a typed path
            // that never existed then fails, and its copied diagnostic carries the operating
            // system's error text.
            await WaitFor(() => !devices.Items.Any(item => item.Contains(device)));
            page.FindByName<Entry>("PortNameEntry").Text = device + "-gone";
            await Click(page, "CheckConnectionButton");
            await WaitFor(() => page.FindByName<Button>("CopyDiagnosticButton").IsVisible);
            await Click(page, "CopyDiagnosticButton");
            Assert.Contains("No such file or directory", await Clipboard.Default.GetTextAsync());
        }
        finally
        {
            // This runs even when an assertion fails, so later tests never see these devices
            // listed.
            await navigation.PopAsync();
            File.Delete(device);
            File.Delete(device + "-2");
        }
    }
}
