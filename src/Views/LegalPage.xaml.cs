/*
 * Shows the privacy policy and then the EULA in a web view, and lets the user accept each one only
 * after scrolling to its end. The constructor starts LoadLegalText. It picks the document by
 * AcceptPrivacyCheck, reads a bundled HTML file, shows only the section for the saved app
 * language, and adds theme colours and a scroll script. It then enables the current accept button
 * when the script reports 'scrolled:end'. Accepting the privacy policy switches to the EULA.
 * Accepting the EULA saves the acceptance version and UTC time in Preferences and opens
 * registration.
 */
using System.Text.RegularExpressions;
using VelreLor.Resources.Strings;
using Microsoft.Maui.Storage;

namespace VelreLor.Views;

public partial class LegalPage : ContentPage
{
    /// <summary>
    /// Saved under legal_acceptance_version when the EULA is accepted, so it records which text the
    /// user agreed to.
    /// </summary>
    public const string LegalDocumentVersion = "2.0-2026-08-13";
    /// <summary>
    /// Starts true, so neither accept handler goes on until LoadLegalText has shown a document; it
    /// is set back to true whenever a load fails.
    /// </summary>
    bool downloadError = true;
    /// <summary>
    /// False while the privacy policy is shown; once true, LoadLegalText loads the EULA and the
    /// scroll handler enables the EULA button instead.
    /// </summary>
    bool AcceptPrivacyCheck = false;
    bool AcceptEULACheck = false;

    public LegalPage()
    {
	InitializeComponent();

        LegalLabel.Text = Lang.LegalLabel;
        LegalInfo.Text = Lang.LegalInfo;
        AcceptPrivacyButton.Text = Lang.AcceptPrivacyButton;
        AcceptEULAButton.Text = Lang.AcceptEULAButton;

        LoadLegalText();
    }

    async Task<string> PrivacyLoadAndCleanHtmlAsync()
    {
	// Falls back to en when no language has been saved.
	string lang = Preferences.Get("app_lang", "en");

        string html = await LoadBundledLegalHtmlAsync("Legal/privacy.html");
        // Rewrites each opening div whose id is content-pl, content-en or content-de, keeping only
        // the id and a display style. For example, with app_lang "DE" both codes are lowercased,
        // so content-de gets display:block and the other two get display:none. Other attributes on
        // those divs are dropped.
        html = Regex.Replace(
            html,
            @"<div[^>]*id\s*=\s*[""']content-(pl|en|de)[""'][^>]*>",
            m => {
                string code = m.Groups[1].Value.ToLower();
                if (code == lang.ToLower())
                    return $"<div id=\"content-{code}\" style=\"display:block;\">";
                else
                    return $"<div id=\"content-{code}\" style=\"display:none;\">";
            },
            RegexOptions.IgnoreCase
        );

        string styleTag = BuildLegalStyle();
        // Puts the theme style just before </head>, so it comes after any styles already in the
        // head.
        html = html.Replace("</head>", styleTag + "</head>");
        // Removes the back-button link only when it matches this exact markup.
        html = Regex.Replace(
            html,
            @"<a id=""back-button"" href=""/"" class=""back-button"">&#8592; Powrót</a>",
            "",
            RegexOptions.IgnoreCase | RegexOptions.Singleline
        );
        // The script navigates to 'scrolled:end' once the bottom is within 10 pixels. For example,
        // scrollY 1500 plus innerHeight 800 gives 2300, which passes when scrollHeight is 2305,
        // because the threshold is 2295.
        html = html.Replace("</body>", @"
            <script>
              document.addEventListener('scroll', function() {
                var scrollY = window.scrollY || window.pageYOffset;
                var visible = window.innerHeight;
                var totalHeight = document.body.scrollHeight;

                if (scrollY + visible >= totalHeight - 10) {
                  location.href = 'scrolled:end';
                }
              });
            </script>
            </body>");

        return html;
    }

    /// <summary>
    /// Same steps as PrivacyLoadAndCleanHtmlAsync, applied to the bundled EULA file.
    /// </summary>
    async Task<string> EULALoadAndCleanHtmlAsync()
    {
	string lang = Preferences.Get("app_lang", "en");

        string html = await LoadBundledLegalHtmlAsync("Legal/eula.html");
        html = Regex.Replace(
            html,
            @"<div[^>]*id\s*=\s*[""']content-(pl|en|de)[""'][^>]*>",
            m => {
                string code = m.Groups[1].Value.ToLower();
                if (code == lang.ToLower())
                    return $"<div id=\"content-{code}\" style=\"display:block;\">";
                else
                    return $"<div id=\"content-{code}\" style=\"display:none;\">";
            },
            RegexOptions.IgnoreCase
        );

        string styleTag = BuildLegalStyle();
        html = html.Replace("</head>", styleTag + "</head>");
        html = Regex.Replace(
            html,
            @"<a id=""back-button"" href=""/"" class=""back-button"">&#8592; Powrót</a>",
            "",
            RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        html = html.Replace("</body>", @"
            <script>
              document.addEventListener('scroll', function() {
                var scrollY = window.scrollY || window.pageYOffset;
                var visible = window.innerHeight;
                var totalHeight = document.body.scrollHeight;

                if (scrollY + visible >= totalHeight - 10) {
                  location.href = 'scrolled:end';
                }
              });
            </script>
            </body>");

        return html;
    }

    /// <summary>
    /// Any exception from opening or reading the packaged file reaches the catch in LoadLegalText.
    /// </summary>
    static async Task<string> LoadBundledLegalHtmlAsync(string filename)
    {
        using Stream stream = await FileSystem.OpenAppPackageFileAsync(filename);
        using StreamReader reader = new(stream);
        return await reader.ReadToEndAsync();
    }

    static string BuildLegalStyle()
    {
        // Reads the theme when the page is built; a null Application.Current counts as light.
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        string backgroundColor = isDark ? "#1f1f1f" : "#ffffff";
        string textColor = isDark ? "#f5f5f5" : "#141414";
        string linkColor = isDark ? "#8ab4f8" : "#05357d";

        return $@"<style>
                    html, body {{ background-color: {backgroundColor}; }}
                    body {{ font-family: 'Open Sans', sans-serif; }}
                    body, body * {{ color: {textColor}; }}
                    body a {{ color: {linkColor}; }}
                    ul, ol {{ margin-left: 20px; }}
                  </style>";
    }


    async void LoadLegalText()
    {
        try
        {
            string html = AcceptPrivacyCheck ? await EULALoadAndCleanHtmlAsync() : await PrivacyLoadAndCleanHtmlAsync();

            LegalWebView.Source = new HtmlWebViewSource
            {
                Html = html
            };

            // Only 'scrolled:end' is handled and cancelled; every other URL passes through.
            LegalWebView.Navigating += (s, e) =>
            {
                // Anulowanie nawigacji do 'scrolled:end' oraz ustawienie przycisku na włączony:
                if (e.Url == "scrolled:end")
                {
                    if (!AcceptPrivacyCheck)
                    {
                        AcceptPrivacyButton.IsEnabled = true;
                    }
                    else
                    {
                        AcceptEULAButton.IsEnabled = true;
                    }
                    e.Cancel = true; // Nie będzie próby załadowania "scrolled:end"
                }
            };
            // Cleared only after the source is set, so the accept handlers go on only for a
            // document that loaded.
            downloadError = false;
        }
        catch
        {
            // Any failure while loading or rewriting shows the localized error text and keeps the
            // accept handlers blocked.
            LegalWebView.Source = new HtmlWebViewSource
            {
                Html = "<p style='color:red;'>" + Lang.DownloadLegalError + "</p>"
            };
            downloadError = true;
        }
    }

    void AcceptPrivacyButton_Clicked(object sender, EventArgs e)
    {
        if (downloadError == false)
        {
            AcceptPrivacyCheck = true;
            AcceptPrivacyButton.IsVisible = false;
            AcceptEULAButton.IsVisible = true;
            // AcceptPrivacyCheck is now true, so this reload shows the EULA.
            LoadLegalText();
        }
    }

    async void AcceptEULAButton_Clicked(object sender, EventArgs e)
    {
        AcceptPrivacyCheck = true;
        AcceptEULACheck = true;

        if (downloadError == false)
        {
            Preferences.Set("legal_acceptance_version", LegalDocumentVersion);
            Preferences.Set("legal_acceptance_utc", DateTimeOffset.UtcNow.ToString("O"));
            // Both flags are true here, because this handler sets them at its start.
            await Navigation.PushAsync(new RegistrationPage(AcceptPrivacyCheck, AcceptEULACheck));
        }
    }
}
