/*
 * Runs a two-step email sign-up screen. The user enters a name and an email, and the page asks the
 * API whether that email exists and is verified. A verified account goes straight to
 * ConnectingPage. A known but unverified email gets a new code, and an unknown one is registered
 * and then sent a code. After a code is sent, the code fields appear and the send button stays
 * locked for a 30-second countdown. Both handlers share one cancellable request that leaving the
 * page cancels, and a verified name and email are saved in Preferences to prefill the form.
 */
using VelreLor.Resources.Strings;
using VelreLor.Services;
using System.Net.Mail;
using System.Timers;

namespace VelreLor.Views
{
    public partial class RegistrationPage : ContentPage
    {
        private readonly IVelreLorApiClient _apiClient;
        /// <summary>
        /// Stays null until the first code is sent; each send replaces it with a new timer.
        /// </summary>
        private System.Timers.Timer _countdownTimer;
        /// <summary>
        /// Seconds left before the send button unlocks. It is positive only while a countdown runs,
        /// and OnAppearing and SetBusy both read it.
        /// </summary>
        private int _secondsRemaining;
        /// <summary>
        /// Each handler disposes the previous source and creates its own. Cancelling it in
        /// OnDisappearing makes the pending await throw OperationCanceledException, which both
        /// handlers swallow.
        /// </summary>
        private CancellationTokenSource? _request;
        /// <summary>
        /// Stops a second tap from starting another verification while one is in flight.
        /// </summary>
        private bool _isVerifying;

        public RegistrationPage(bool languageConfirmed, bool legalAccepted)
        {
            InitializeComponent();
            // Resolves the client from the app's service container and throws if the handler or
            // container is not ready.
            _apiClient = Application.Current?.Handler?.MauiContext?.Services
                .GetRequiredService<IVelreLorApiClient>()
                ?? throw new InvalidOperationException("API services are unavailable.");

            RegistrationForm.Text = Lang.RegistrationForm;
            NameOrCompany.Placeholder = Lang.NameOrCompany;
            EmailAddress.Placeholder = Lang.EmailAddress;
            NewsletterConsentLabel.Text = Lang.NewsletterConsent;
            SendActivationCode.Text = Lang.SendActivationCode;
            ActivationCodeLabel.Text = Lang.ActivationCodeLabel;
            CodeEntry.Placeholder = Lang.CodeEntry;
            VerifyCodeButton.Text = Lang.VerifyCodeButton;

            // Prefills the form from the last verified sign-up. The fields stay empty when nothing
            // has been saved.
            NameOrCompany.Text = Preferences.Get("verified_name", "");
            EmailAddress.Text = Preferences.Get("verified_email", "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A countdown stopped when the page went away goes on when it comes back.
            if (_secondsRemaining > 0) _countdownTimer?.Start();
        }

        protected override void OnDisappearing()
        {
            _request?.Cancel();
            // Stops ticks while the page is hidden. The remaining seconds are kept so OnAppearing
            // can resume the countdown.
            _countdownTimer?.Stop();
            base.OnDisappearing();
        }

        private async void OnSendCodeClicked(object sender, EventArgs e)
        {
            var name = NameOrCompany.Text?.Trim() ?? "";
            var email = EmailAddress.Text?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email))
            {
                await DisplayAlertAsync(Lang.Error, Lang.EntryError, Lang.OK);
                return;
            }
            // Checks only that the address parses; the API decides whether it is usable.
            if (!MailAddress.TryCreate(email, out _))
            {
                await DisplayAlertAsync(Lang.Error, Lang.EmailError, Lang.OK);
                return;
            }

            SetBusy(true);
            // Releases the source from any earlier request before this request takes its place.
            _request?.Dispose();
            _request = new CancellationTokenSource();

            try
            {
                var check = await _apiClient.CheckUserAsync(email, _request.Token);
                if (!check.IsSuccess || check.Value is null) { await ShowApiError(check.ErrorCode); return; }

                // A verified account needs no code, so its details are saved and the code step is
                // skipped.
                if (check.Value.Exists && check.Value.Verified)
                {
                    Preferences.Set("verified_name", name);
                    Preferences.Set("verified_email", email);
                    await DisplayAlertAsync(Lang.infoTitle, Lang.ActivationCodeActivated, Lang.OK);
                    await Navigation.PushAsync(new ConnectingPage(name, email));
                    return;
                }

                var language = Preferences.Get("app_lang", "en");
                // An existing unverified email only gets a new code. A new email is registered
                // with the newsletter checkbox, the device's two-letter language and the app
                // version.
                var send = check.Value.Exists
                    ? await _apiClient.SendVerificationCodeAsync(email, language, _request.Token)
                    : await _apiClient.RegisterAsync(
                        name, email, language, System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName,
                        NewsletterConsentCheckBox.IsChecked, "newsletter-v1-2026-08-13",
                        AppInfo.Current.VersionString, "privacy-v2-2026-08-17", _request.Token);
                if (!send.IsSuccess) { await ShowApiError(send.ErrorCode); return; }

                await DisplayAlertAsync(check.Value.Exists ? Lang.CodeSent : Lang.NewAccount,
                    check.Value.Exists ? Lang.SendSuccessAgain : Lang.SendSuccess, Lang.OK);
                ShowVerificationFields();
                StartResendCountdown();
            }
            catch (OperationCanceledException) { }
            finally { SetBusy(false); }
        }

        private async void OnVerifyCodeClicked(object sender, EventArgs e)
        {
            if (_isVerifying) return;
            var code = CodeEntry.Text?.Trim() ?? "";
            var email = EmailAddress.Text?.Trim() ?? "";
            var name = NameOrCompany.Text?.Trim() ?? "";
            if (string.IsNullOrWhiteSpace(code))
            {
                await DisplayAlertAsync(Lang.Error, Lang.CodeError, Lang.OK);
                return;
            }

            _isVerifying = true;
            SetBusy(true);
            _request?.Dispose();
            _request = new CancellationTokenSource();
            try
            {
                var result = await _apiClient.VerifyCodeAsync(email, code, _request.Token);
                if (!result.IsSuccess)
                {
                    // On verification, http_400 is reported as an expired code. Any other error
                    // code goes through ApiErrorText.
                    await DisplayAlertAsync(Lang.Error, result.ErrorCode == "http_400" ? Lang.CodeExpired : ApiErrorText(result.ErrorCode), Lang.OK);
                    return;
                }

                Preferences.Set("verified_name", name);
                Preferences.Set("verified_email", email);
                // Stops the resend countdown, since no further codes are needed once verification
                // succeeds.
                _countdownTimer?.Stop();
                await DisplayAlertAsync(Lang.Success, Lang.CodeCorrect, Lang.OK);
                await Navigation.PushAsync(new ConnectingPage(name, email));
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { await DisplayAlertAsync(Lang.Error, ex.Message, Lang.OK); }
            finally { _isVerifying = false; SetBusy(false); }
        }

        private void ShowVerificationFields()
        {
            ActivationCodeLabel.IsVisible = true;
            CodeEntry.IsVisible = true;
            VerifyCodeButton.IsVisible = true;
        }

        private void StartResendCountdown()
        {
            _secondsRemaining = 30;
            SendActivationCode.IsEnabled = false;
            SendActivationCode.Text = $"{Lang.SendActivationCodeAgain} {_secondsRemaining}s";
            _countdownTimer?.Dispose();
            _countdownTimer = new System.Timers.Timer(1000);
            // Elapsed fires off the UI thread, so the decrement and the label changes run on the
            // main thread. Starting from 30, the 29th tick shows "1s" and the 30th reaches 0,
            // stops the timer and unlocks the button.
            _countdownTimer.Elapsed += (_, _) => MainThread.BeginInvokeOnMainThread(() =>
            {
                _secondsRemaining--;
                if (_secondsRemaining > 0)
                    SendActivationCode.Text = $"{Lang.SendActivationCodeAgain} {_secondsRemaining}s";
                else
                {
                    _countdownTimer?.Stop();
                    SendActivationCode.Text = Lang.SendActivationCodeAgain;
                    SendActivationCode.IsEnabled = true;
                }
            });
            _countdownTimer.Start();
        }

        private void SetBusy(bool busy)
        {
            Spinner.IsVisible = busy;
            Spinner.IsRunning = busy;
            VerifyCodeButton.IsEnabled = !busy;
            // While a countdown runs, the send button stays disabled, so ending a request cannot
            // unlock it early.
            if (_secondsRemaining <= 0) SendActivationCode.IsEnabled = !busy;
        }

        private Task ShowApiError(string code) => DisplayAlertAsync(Lang.Error, ApiErrorText(code), Lang.OK);

        /// <summary>
        /// Unrecognised codes are appended to a generic server-error message, so a code such as
        /// http_500 still appears to the user.
        /// </summary>
        private static string ApiErrorText(string code) => code switch
        {
            "api_timeout" => "The server did not respond before the timeout.",
            "api_unavailable" => Lang.FailedConnect,
            "invalid_response" => "The server returned an invalid response.",
            _ => Lang.ServerErrorReturn + " " + code
        };
    }
}
