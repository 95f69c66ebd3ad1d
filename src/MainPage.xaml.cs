/*
 * Restores the saved UI culture at startup, lets the user preview a language by picking it in a
 * list, and on confirmation saves the choice and navigates onward. Selection and confirmation
 * share the view model's SelectedLanguage and the thread's CurrentUICulture, which
 * ApplyLocalization reads through Lang to relabel the controls. Where confirmation leads depends
 * on stored legal-acceptance and verified-email preferences.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System.Globalization;
using VelreLor.Resources.Strings;

namespace VelreLor
{
    public partial class MainPage : ContentPage
    {
        private LanguagePickerViewModel viewModel;

        public MainPage()
        {
            InitializeComponent();

            string savedLang = Preferences.Get("app_lang", "en");
            // The culture must be set before ApplyLocalization runs, because the Lang lookups
            // resolve against CurrentUICulture.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(savedLang);

            viewModel = new LanguagePickerViewModel();
            BindingContext = viewModel;

            ApplyLocalization();
        }

        /// <summary>
        /// Lang values depend on the current UI culture, so this must be re-run after every culture
        /// change to refresh the labels.
        /// </summary>
        private void ApplyLocalization()
        {
            TitleName.Text = Lang.TitleName;
            SelectLanguage.Text = Lang.SelectLanguage;
            ConfirmButton.Text = Lang.ConfirmButtonText;
        }

        private async void OnConfirmLanguageClicked(object sender, EventArgs e)
        {
            // With no selection, only an alert is shown and nothing is saved.
            if (viewModel.SelectedLanguage == null)
            {
                await DisplayAlertAsync(
                    Lang.infoTitle,
                    Lang.SelectLanguageFirstMessage,
                    Lang.OK);
                return;
            }

            // An item without a code falls back to English.
            string langCode = viewModel.SelectedLanguage.LanguageCode ?? "en";

            // Only a confirmed choice is persisted, so a language merely previewed through the
            // list is not restored on the next launch.
            Preferences.Set("app_lang", langCode);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(langCode);

            ApplyLocalization();

            // v2.0: check whether legal documents were already accepted
            if (Preferences.Get("legal_acceptance_version", "") == "2.0-2026-08-13")
            {
                // Legal already confirmed — check email verification status
                string verifiedEmail = Preferences.Get("verified_email", "");
                string verifiedName  = Preferences.Get("verified_name", "");

                if (!string.IsNullOrWhiteSpace(verifiedEmail))
                {
                    // Email already confirmed — go directly to ConnectingPage
                    await Navigation.PushAsync(new Views.ConnectingPage(verifiedName, verifiedEmail));
                }
                else
                {
                    // Not yet verified — go to RegistrationPage (skip legal sections)
                    await Navigation.PushAsync(new Views.RegistrationPage(languageConfirmed: true, legalAccepted: true));
                }
            }
            else
            {
                // First launch or legal version updated — show LegalPage
                await Navigation.PushAsync(new Views.LegalPage());
            }
        }

        private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing every flag first leaves at most one item marked selected.
            foreach (LanguageItem lang in viewModel.Languages)
            {
                lang.IsSelected = false;
            }

            var selected = e.CurrentSelection
                .FirstOrDefault() as LanguageItem;

            // An empty selection leaves all items unmarked and the culture unchanged.
            if (selected != null)
            {
                selected.IsSelected = true;

                string langCode = selected.LanguageCode ?? "en";
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(langCode);

                ApplyLocalization();

                viewModel.UpdateLanguages();
            }
        }
    }
}
