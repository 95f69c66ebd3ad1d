/*
 * Code-behind for the connecting page: it builds a ConnectingViewModel from services held by the
 * running MAUI application plus the given email, then mirrors the view model's state into the
 * controls and forwards button clicks to it. The constructor subscribes to PropertyChanged before
 * setting the binding context. The view model is initialized on the first appearance only, and
 * every later property change is posted to the main thread, where RefreshPickers runs for list
 * changes and RefreshState runs every time. Leaving the page cancels any running operation.
 */
using System.ComponentModel;
using VelreLor.Models;
using VelreLor.Resources.Strings;
using VelreLor.Services;
using VelreLor.ViewModels;

namespace VelreLor.Views;

public partial class ConnectingPage : ContentPage
{
    /// <summary>
    /// Owned by this page and created once in the constructor; every handler and refresh method
    /// reads or drives this same instance.
    /// </summary>
    private readonly ConnectingViewModel _viewModel;
    /// <summary>
    /// Set on the first OnAppearing so that later appearances, such as returning to the page, do
    /// not run InitializeAsync again.
    /// </summary>
    private bool _initialized;

    public ConnectingPage(string name, string email)
    {
        InitializeComponent();

        // Throws when the application, its handler or the MAUI context is not yet available, so
        // the page can only be built after the app has a handler.
        IServiceProvider services = Application.Current?.Handler?.MauiContext?.Services
            ?? throw new InvalidOperationException("MAUI services are unavailable.");
        _viewModel = new(
            services.GetRequiredService<ISerialDeviceDiscovery>(),
            services.GetRequiredService<IEspToolService>(),
            services.GetRequiredService<IFirmwareRepository>(),
            services.GetRequiredService<IRemoteFirmwareService>(),
            services.GetRequiredService<IUploadReportQueue>(),
            email);
        // Subscribed before the binding context is set, so later changes raised by the view model
        // reach OnViewModelChanged.
        _viewModel.PropertyChanged += OnViewModelChanged;
        BindingContext = _viewModel;
        ApplyLocalization();
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The flag is set before the await, so an appearance that happens while InitializeAsync is
        // still running returns here instead of starting a second initialization.
        if (_initialized) return;
        _initialized = true;
        await _viewModel.InitializeAsync();
        // Pickers and state are refreshed explicitly once initialization completes, in addition to
        // any change events raised during it.
        RefreshPickers();
        RefreshState();
    }

    protected override void OnDisappearing()
    {
        // Cancels before the base call, so a scan, probe, backup or flash does not keep running
        // after the page is left.
        _viewModel.CancelOperation();
        base.OnDisappearing();
    }

    private void ApplyLocalization()
    {
        UploadButton.Text = Lang.UploadFirmware;
        FirmwarePicker.Title = Lang.FirmwarePicker;
        SelectFirmwareLabel.Text = Lang.SelectFirmwareLabel;
        DownloadButton.Text = Lang.DownloadButton;
        CheckConnectionButton.Text = Lang.CheckConnectionButton;
        // The /dev/cu.* hint is appended as fixed text after the localized placeholder.
        PortNameEntry.Placeholder = Lang.PortNameEntry + " (/dev/cu.*)";
        RetryScanButton.Text = Lang.RetryScanButton;
        uploadFirmwareToDeviceLabel.Text = Lang.uploadFirmwareToDeviceLabel;
        BackupFirmware.Text = Lang.BackupFirmware;
        DeleteFirmwareButton.Text = Lang.DeleteSelectedFile;
        // All three step labels share the same localized text.
        StepButtonLabel1.Text = Lang.StepButtonLabel;
        StepButtonLabel2.Text = Lang.StepButtonLabel;
        StepButtonLabel3.Text = Lang.StepButtonLabel;
        ImportButton.Text = Lang.ImportFirmware;
        ExportButton.Text = Lang.ExportFirmware;
        CancelButton.Text = Lang.CancelOperation;
        CopyDiagnosticButton.Text = Lang.CopyDiagnostic;
        BackendFirmwareButton.Text = Lang.DownloadCurrentFirmware;
    }

    private async void OnCheckConnectionClicked(object sender, EventArgs e)
    {
        // A typed port name is passed to the view model before probing. A blank or whitespace
        // entry leaves the current device selection as it is.
        if (!string.IsNullOrWhiteSpace(PortNameEntry.Text))
            _viewModel.SelectManualPort(PortNameEntry.Text);
        await _viewModel.ProbeAsync();
    }

    private async void OnDownloadFirmwareClicked(object sender, EventArgs e)
    {
        // On success, Value holds the path of the saved backup. Only its file name is shown, and a
        // blank path shows no alert.
        var result = await _viewModel.BackupAsync();
        if (!result.IsSuccess)
            await DisplayAlertAsync(Lang.Error, ErrorText(result.ErrorCode), Lang.OK);
        else if (!string.IsNullOrWhiteSpace(result.Value))
            await DisplayAlertAsync(Lang.Success, string.Format(Lang.firmwareSavedMessageTemplate, Path.GetFileName(result.Value)), Lang.OK);
    }

    private async void OnUploadFirmwareClicked(object sender, EventArgs e)
    {
        // DisplayAlertAsync returns true for the accept button (OK) and false for Cancel, so
        // flashing starts only after confirmation.
        bool accepted = await DisplayAlertAsync(Lang.infoTitle, Lang.DisconnectWarning, Lang.OK, Lang.CancelOperation);
        if (!accepted) return;

        var result = await _viewModel.FlashAsync();
        if (!result.IsSuccess)
            await DisplayAlertAsync(Lang.Error, ErrorText(result.ErrorCode), Lang.OK);
    }

    private async void OnBackendFirmwareClicked(object sender, EventArgs e)
    {
        var result = await _viewModel.DownloadLatestFirmwareAsync();
        // Checked before IsSuccess, so this code produces an information alert whether or not the
        // result counts as a success.
        if (result.ErrorCode == "firmware_up_to_date")
        {
            await DisplayAlertAsync(Lang.infoTitle, Lang.FirmwareUpToDate, Lang.OK);
            return;
        }
        if (!result.IsSuccess)
            await DisplayAlertAsync(Lang.Error, ErrorText(result.ErrorCode), Lang.OK);
        else
            await DisplayAlertAsync(Lang.Success, Lang.CurrentFirmwareDownloaded, Lang.OK);
    }

    private void OnRetryScanClicked(object sender, EventArgs e)
    {
        _viewModel.RescanDevices();
        PortNameEntry.Focus();
    }

    private void OnPortNameChanged(object sender, TextChangedEventArgs e) => RefreshState();

    private void OnDeviceSelected(object sender, EventArgs e)
    {
        // SelectedIndex is -1 when nothing is chosen. The upper bound also covers an index that is
        // out of range for the current Devices list.
        if (DevicePicker.SelectedIndex >= 0 && DevicePicker.SelectedIndex < _viewModel.Devices.Count)
        {
            _viewModel.SelectedDevice = _viewModel.Devices[DevicePicker.SelectedIndex];
            // Writing the entry fires OnPortNameChanged, which refreshes the button states.
            PortNameEntry.Text = _viewModel.SelectedDevice.PortName;
        }
    }

    private void OnFirmwareSelectedIndexChanged(object sender, EventArgs e)
    {
        if (FirmwarePicker.SelectedIndex >= 0 && FirmwarePicker.SelectedIndex < _viewModel.FirmwarePackages.Count)
            _viewModel.SelectedFirmware = _viewModel.FirmwarePackages[FirmwarePicker.SelectedIndex];
    }

    private void OnCancelClicked(object sender, EventArgs e) => _viewModel.CancelOperation();

    private async void OnImportClicked(object sender, EventArgs e)
    {
        try
        {
            // File types are given only for MacCatalyst, using the generic public.data type.
            var selected = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = Lang.ImportFirmware,
                FileTypes = new(new Dictionary<DevicePlatform, IEnumerable<string>>
                { [DevicePlatform.MacCatalyst] = ["public.data"] })
            });
            // A null result means the picker was dismissed, so nothing is imported and no alert is
            // shown.
            if (selected is null) return;
            var result = await _viewModel.ImportAsync(selected.FullPath);
            // Refreshed whatever the outcome, so the firmware list reflects the repository after
            // the import attempt.
            RefreshPickers();
            if (result.IsSuccess)
                await DisplayAlertAsync(Lang.Success, string.Format(Lang.ImportFirmwareSuccess, result.Value?.DisplayName), Lang.OK);
            else
                await DisplayAlertAsync(Lang.Error, ErrorText(result.ErrorCode), Lang.OK);
        }
        catch (Exception)
        {
            await DisplayAlertAsync(Lang.Error, Lang.ImportPickerError, Lang.OK);
        }
    }

    private async void OnExportClicked(object sender, EventArgs e)
    {
        var package = _viewModel.SelectedFirmware;
        // Only packages with exactly one image can be exported, which matches the ExportButton
        // enablement in RefreshState.
        if (package == null || package.Images.Count != 1)
        {
            await DisplayAlertAsync(Lang.Error, Lang.SelectBackupExport, Lang.OK);
            return;
        }
        // Shares the file at the path of that single image, titled with the package display name.
        await Share.Default.RequestAsync(new ShareFileRequest(package.DisplayName, new ShareFile(package.Images[0].Path)));
    }

    private async void OnDeleteFirmwareClicked(object sender, EventArgs e)
    {
        var package = _viewModel.SelectedFirmware;
        if (package == null)
            return;

        // Factory packages are refused here with an alert, even though RefreshState also disables
        // the delete button for them.
        if (package.IsFactory)
        {
            await DisplayAlertAsync(Lang.DeniedTitle, Lang.CannotDeleteSystemFileMessage, Lang.OK);
            return;
        }

        var confirmed = await DisplayAlertAsync(
            Lang.ConfirmationTitle,
            string.Format(Lang.ConfirmFileDeletionTemplate, package.DisplayName),
            Lang.YesButtonText,
            Lang.NoButtonText);
        if (!confirmed)
            return;

        var result = await _viewModel.DeleteSelectedAsync();
        RefreshPickers();
        if (!result.IsSuccess)
            await DisplayAlertAsync(Lang.Error, ErrorText(result.ErrorCode), Lang.OK);
    }

    private async void OnCopyDiagnosticClicked(object sender, EventArgs e)
    {
        await Clipboard.Default.SetTextAsync(_viewModel.Diagnostic);
    }

    /// <summary>
    /// Each update is posted to the main thread, so controls are changed there whatever thread
    /// raised the event.
    /// </summary>
    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Picker items are rebuilt only when a list itself changes. Any other property
            // refreshes only the state.
            if (e.PropertyName is nameof(ConnectingViewModel.Devices) or nameof(ConnectingViewModel.FirmwarePackages))
                RefreshPickers();
            RefreshState();
        });

    private void RefreshPickers()
    {
        // The picker rows are strings built in the same order as Devices, so a picker index maps
        // directly to a Devices index. IndexOf returns -1 for a selection that is no longer in the
        // list, which clears the picker. Setting SelectedIndex can also fire OnDeviceSelected.
        DevicePicker.ItemsSource = _viewModel.Devices.Select(device => $"{device.Description} — {device.PortName}").ToList();
        if (_viewModel.SelectedDevice is not null)
            DevicePicker.SelectedIndex = _viewModel.Devices.IndexOf(_viewModel.SelectedDevice);

        FirmwarePicker.ItemsSource = _viewModel.FirmwarePackages.Select(package => package.DisplayName).ToList();
        if (_viewModel.SelectedFirmware is not null)
            FirmwarePicker.SelectedIndex = _viewModel.FirmwarePackages.IndexOf(_viewModel.SelectedFirmware);
    }

    private void RefreshState()
    {
        bool busy = _viewModel.IsBusy;
        // Scanning and probing each have their own spinner. The upload spinner and the Cancel
        // button follow IsBusy instead.
        ConnectionSpinner.IsRunning = _viewModel.State == ConnectionWorkflowState.Scanning;
        ConnectionSpinner.IsVisible = ConnectionSpinner.IsRunning;
        SpinnerCheck.IsRunning = _viewModel.State == ConnectionWorkflowState.Probing;
        SpinnerCheck.IsVisible = SpinnerCheck.IsRunning;
        UploadSpinner.IsRunning = busy;
        UploadSpinner.IsVisible = busy;
        CancelButton.IsVisible = busy;
        CopyDiagnosticButton.IsVisible = !string.IsNullOrWhiteSpace(_viewModel.Diagnostic);
        // Probing needs a selected device or a typed port name, and no running operation.
        CheckConnectionButton.IsEnabled = (_viewModel.SelectedDevice is not null || !string.IsNullOrWhiteSpace(PortNameEntry.Text)) && !busy;
        // Backup needs the Ready state. Flashing also needs a selected firmware package.
        DownloadButton.IsEnabled = _viewModel.State == ConnectionWorkflowState.Ready;
        UploadButton.IsEnabled = _viewModel.State == ConnectionWorkflowState.Ready && _viewModel.SelectedFirmware is not null;
        DevicePicker.IsEnabled = !busy;
        PortNameEntry.IsEnabled = !busy;
        FirmwarePicker.IsEnabled = !busy;
        ImportButton.IsEnabled = !busy;
        BackendFirmwareButton.IsEnabled = !busy;
        // When SelectedFirmware is null, the lifted comparison null == 1 is false, so the button
        // is disabled.
        ExportButton.IsEnabled = !busy && _viewModel.SelectedFirmware?.Images.Count == 1;
        // The property pattern fails on null, so the button is enabled only for a selected
        // non-factory package.
        DeleteFirmwareButton.IsEnabled = !busy && _viewModel.SelectedFirmware is { IsFactory: false };

        // An error code takes precedence. Otherwise the raw enum name of the state is shown,
        // without localization.
        ConnectionStatusLabel.Text = _viewModel.ErrorCode is null
            ? _viewModel.State.ToString()
            : ErrorText(_viewModel.ErrorCode);
        var info = _viewModel.DeviceInfo;
        // The chained assignment shows or hides all four device labels together.
        MacLabel.IsVisible = ChipInfoLabel.IsVisible = FlashSizeLabel.IsVisible = BaudrateLabel.IsVisible = info is not null;
        if (info is not null)
        {
            MacLabel.Text = "MAC: " + EspToolOutputParser.MaskMac(info.MacAddress);
            ChipInfoLabel.Text = $"{Lang.ChipInfoLabel} {info.Chip}";
            // Integer division truncates. For example, 4_194_304 bytes shows 4 MB, while 3_000_000
            // bytes shows 2 MB.
            FlashSizeLabel.Text = $"{Lang.FlashSizeLabel} {info.FlashSizeBytes / 1_048_576} MB";
            BaudrateLabel.Text = $"{Lang.BaudrateLabel} {info.BaudRate}";
        }

        var progress = _viewModel.Progress;
        double? fraction = progress?.Fraction;
        // Both bars receive the same fraction, and the state decides which one is visible. A null
        // fraction leaves the previous values in place.
        DownloadProgress.IsVisible = _viewModel.State == ConnectionWorkflowState.BackingUp;
        UploadProgress.IsVisible = _viewModel.State == ConnectionWorkflowState.Flashing;
        if (fraction is not null)
        {
            DownloadProgress.Progress = fraction.Value;
            UploadProgress.Progress = fraction.Value;
        }
        ProgressLabel.Text = progress?.Message ?? string.Empty;
        UploadSuccess.IsVisible = _viewModel.State == ConnectionWorkflowState.Succeeded;
        UploadSuccess.Text = _viewModel.State == ConnectionWorkflowState.Succeeded ? Lang.Success : string.Empty;
    }

    /// <summary>
    /// Maps error codes to fixed English text instead of Lang resources. An unknown code is echoed
    /// back, and a null code becomes "unknown": for example, null produces "Operation failed
    /// (unknown). Reconnect the device and retry."
    /// </summary>
    private static string ErrorText(string? code) => code switch
    {
        "port_busy" => "The serial port is used by another application.",
        "port_permission_denied" => "macOS denied access to the serial device.",
        "helper_architecture" => "The bundled esptool helper has the wrong architecture.",
        "unconfirmed_full_image" => "This image is not confirmed as a complete image for offset 0x0.",
        "backup_size_mismatch" => "The backup size differs from the detected flash size.",
        "verification_missing" => "esptool did not report successful verification.",
        "cancelled" => "The operation was cancelled.",
        "timeout" => "The device did not respond before the timeout.",
        "firmware_not_available" => "No firmware is currently published for this application.",
        "firmware_integrity_failed" or "factory_support_invalid" => "Firmware integrity verification failed.",
        _ => "Operation failed (" + (code ?? "unknown") + "). Reconnect the device and retry."
    };
}
