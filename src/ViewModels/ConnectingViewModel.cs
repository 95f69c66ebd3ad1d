using System.ComponentModel;
using System.Runtime.CompilerServices;
using VelreLor.Models;
using VelreLor.Services;
using DeviceInfo = VelreLor.Models.DeviceInfo;

namespace VelreLor.ViewModels;

/// <summary>
/// Drives the connecting step: device discovery, probe, backup, flash and the firmware list.
/// Every operation ends as an OperationResult whose failure code is also left in ErrorCode;
/// device changes arrive from a background watch, so list and state changes take one lock.
/// </summary>
public sealed class ConnectingViewModel : INotifyPropertyChanged
{
    private const string UpToDate = "firmware_up_to_date";

    private readonly ISerialDeviceDiscovery _discovery;
    private readonly IEspToolService _espTool;
    private readonly IFirmwareRepository _repository;
    private readonly IRemoteFirmwareService _remoteFirmware;
    private readonly IUploadReportQueue _uploadReports;
    private readonly string _email;
    private readonly IProgress<FlashProgress> _progress;
    private readonly object _gate = new();
    private CancellationTokenSource? _operation;
    private CancellationTokenSource? _watch;

    private List<SerialDevice> _devices = [];
    private List<FirmwarePackage> _firmwarePackages = [];
    private SerialDevice? _selectedDevice;
    private FirmwarePackage? _selectedFirmware;
    private bool _isBusy;
    private ConnectionWorkflowState _state;
    private string? _errorCode;
    private DeviceInfo? _deviceInfo;
    private FlashProgress? _flashProgress;
    private string _diagnostic = "";

    public ConnectingViewModel(
        ISerialDeviceDiscovery discovery,
        IEspToolService espTool,
        IFirmwareRepository repository,
        IRemoteFirmwareService remoteFirmware,
        IUploadReportQueue uploadReports,
        string email)
    {
        _discovery = discovery;
        _espTool = espTool;
        _repository = repository;
        _remoteFirmware = remoteFirmware;
        _uploadReports = uploadReports;
        _email = email;
        _progress = new ProgressSink(this);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public List<SerialDevice> Devices { get => _devices; private set => Set(ref _devices, value); }

    public List<FirmwarePackage> FirmwarePackages { get => _firmwarePackages; private set => Set(ref _firmwarePackages, value); }

    public SerialDevice? SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            lock (_gate) SelectDevice(value);
        }
    }

    public FirmwarePackage? SelectedFirmware { get => _selectedFirmware; set => Set(ref _selectedFirmware, value); }

    public bool IsBusy { get => _isBusy; private set => Set(ref _isBusy, value); }

    public ConnectionWorkflowState State { get => _state; private set => Set(ref _state, value); }

    public string? ErrorCode { get => _errorCode; private set => Set(ref _errorCode, value); }

    public DeviceInfo? DeviceInfo { get => _deviceInfo; private set => Set(ref _deviceInfo, value); }

    public FlashProgress? Progress { get => _flashProgress; private set => Set(ref _flashProgress, value); }

    public string Diagnostic { get => _diagnostic; private set => Set(ref _diagnostic, value); }

    /// <summary>
    /// Starts the device watch in the background, loads the firmware list and sends the upload
    /// reports an earlier run left queued. Never throws.
    /// </summary>
    public async Task InitializeAsync()
    {
        CancellationToken token;
        lock (_gate)
        {
            _watch = new CancellationTokenSource();
            token = _watch.Token;
            State = ConnectionWorkflowState.Scanning;
        }
        _ = Task.Run(() => WatchDevicesAsync(token));

        try
        {
            await ReloadFirmwareAsync(null);
        }
        catch (Exception exception)
        {
            ShowFailure("firmware_list_failed", exception.Message);
        }

        try
        {
            await _uploadReports.FlushAsync(token);
        }
        catch (Exception)
        {
            // Unsent reports stay in the queue for the next start.
        }
    }

    /// <summary>Cancels the running operation and the device watch.</summary>
    public void CancelOperation()
    {
        lock (_gate)
        {
            _operation?.Cancel();
            _watch?.Cancel();
        }
    }

    /// <summary>Starts the device watch anew, so ports plugged in after a cancel are listed.</summary>
    public void RescanDevices()
    {
        lock (_gate)
        {
            _watch?.Cancel();
            _watch = new CancellationTokenSource();
            var token = _watch.Token;
            _ = Task.Run(() => WatchDevicesAsync(token));
        }
    }

    /// <summary>Selects the listed device with that port, or a bare device for a typed port.</summary>
    public void SelectManualPort(string portName)
    {
        var port = portName.Trim();
        lock (_gate)
            SelectDevice(Devices.FirstOrDefault(device => device.PortName == port) ?? new SerialDevice(port, null, null, port));
    }

    public Task<OperationResult<DeviceInfo>> ProbeAsync()
    {
        var device = SelectedDevice;
        return RunAsync(
            () => device is null ? ("no_device_selected", "Select a serial port first.") : null,
            async token =>
            {
                State = ConnectionWorkflowState.Probing;
                DeviceInfo = null;
                var result = await _espTool.ProbeAsync(device!, _progress, token);
                if (result.IsSuccess)
                    DeviceInfo = result.Value;
                return result;
            },
            result => result.IsSuccess ? ConnectionWorkflowState.Ready : ConnectionWorkflowState.Failed);
    }

    /// <summary>
    /// Reads the whole flash into a partial file that is committed on success and discarded
    /// otherwise; the device stays Ready either way.
    /// </summary>
    public Task<OperationResult<string>> BackupAsync()
    {
        var device = DeviceInfo;
        return RunAsync(
            () => State != ConnectionWorkflowState.Ready || device is null ? ("not_ready", "Check the connection first.") : null,
            async token =>
            {
                State = ConnectionWorkflowState.BackingUp;
                var timestamp = DateTimeOffset.Now;
                var partialPath = _repository.CreatePartialBackupPath(device!, timestamp);
                var committed = false;
                try
                {
                    var read = await _espTool.ReadFlashAsync(device!, partialPath, _progress, token);
                    if (!read.IsSuccess)
                        return OperationResult<string>.Failure(read.ErrorCode ?? "backup_failed", read.Diagnostic);
                    var commit = await _repository.CommitBackupAsync(partialPath, device!, timestamp, token);
                    committed = commit.IsSuccess;
                    return commit.IsSuccess ? OperationResult<string>.Success(commit.Value!, read.Diagnostic) : commit;
                }
                finally
                {
                    if (!committed)
                        await _repository.DiscardPartialBackupAsync(partialPath);
                    await ReloadFirmwareAsync(null);
                }
            },
            _ => ConnectionWorkflowState.Ready);
    }

    /// <summary>
    /// Validates and writes the selected package, then reports the upload. A report that cannot
    /// be sent stays queued and does not fail the flash.
    /// </summary>
    public async Task<OperationResult> FlashAsync()
    {
        var device = DeviceInfo;
        var package = SelectedFirmware;
        var written = false;
        var result = await RunAsync<FirmwarePackage>(
            () => State != ConnectionWorkflowState.Ready || device is null ? ("not_ready", "Check the connection first.")
                : package is null ? ("no_firmware_selected", "Select a firmware package first.")
                : null,
            async token =>
            {
                var validation = await _repository.ValidateAsync(package!, token);
                if (!validation.IsSuccess)
                    return validation;

                State = ConnectionWorkflowState.Flashing;
                written = true;
                var write = await _espTool.WriteFirmwareAsync(device!, validation.Value ?? package!, _progress, token);
                if (!write.IsSuccess)
                    return OperationResult<FirmwarePackage>.Failure(write.ErrorCode ?? "flash_failed", write.Diagnostic);

                State = ConnectionWorkflowState.Succeeded;
                try
                {
                    await _uploadReports.EnqueueAndFlushAsync(_email, device!.MacAddress, package!.Version, token);
                }
                catch (Exception)
                {
                    // The queue keeps the report for a later flush.
                }
                return OperationResult<FirmwarePackage>.Success(package!, write.Diagnostic);
            },
            // A package that fails validation never reaches the device, so it stays Ready.
            result => result.IsSuccess ? ConnectionWorkflowState.Succeeded
                : written ? ConnectionWorkflowState.Failed
                : ConnectionWorkflowState.Ready);
        return result.IsSuccess
            ? OperationResult.Success(result.Diagnostic)
            : OperationResult.Failure(result.ErrorCode!, result.Diagnostic);
    }

    /// <summary>
    /// Downloads the newest server release, lists and selects it, then returns to the prior state.
    /// The up-to-date answer comes back as the service's failure but is not shown as an error.
    /// </summary>
    public Task<OperationResult<FirmwarePackage>> DownloadLatestFirmwareAsync()
    {
        var prior = State;
        return RunAsync(
            () => null,
            async token =>
            {
                State = ConnectionWorkflowState.DownloadingFirmware;
                var result = await _remoteFirmware.DownloadLatestAsync(token);
                if (result.IsSuccess)
                    await ReloadFirmwareAsync(result.Value!.Id);
                return result;
            },
            _ => prior);
    }

    public Task<OperationResult<FirmwarePackage>> ImportAsync(string sourcePath) =>
        RunAsync(
            () => null,
            async token =>
            {
                var result = await _repository.ImportCandidateAsync(sourcePath, token);
                if (result.IsSuccess)
                    await ReloadFirmwareAsync(result.Value!.Id);
                return result;
            },
            _ => State);

    public async Task<OperationResult> DeleteSelectedAsync()
    {
        var package = SelectedFirmware;
        var result = await RunAsync<bool>(
            () => package is null ? ("no_firmware_selected", "Select a firmware package first.") : null,
            async token =>
            {
                var deleted = await _repository.DeleteAsync(package!, token);
                if (!deleted.IsSuccess)
                    return OperationResult<bool>.Failure(deleted.ErrorCode ?? "delete_failed", deleted.Diagnostic);
                // The deleted package is gone from the list, so another one is selected.
                await ReloadFirmwareAsync(null);
                return OperationResult<bool>.Success(true, deleted.Diagnostic);
            },
            _ => State);
        return result.IsSuccess
            ? OperationResult.Success(result.Diagnostic)
            : OperationResult.Failure(result.ErrorCode!, result.Diagnostic);
    }

    /// <summary>
    /// Runs one operation: refuses it while another runs or when <paramref name="refusal"/> names
    /// a reason, turns exceptions and cancellation into failure codes, and settles the state.
    /// </summary>
    private async Task<OperationResult<T>> RunAsync<T>(
        Func<(string Code, string Diagnostic)?> refusal,
        Func<CancellationToken, Task<OperationResult<T>>> work,
        Func<OperationResult<T>, ConnectionWorkflowState> settle)
    {
        CancellationTokenSource operation;
        lock (_gate)
        {
            var refused = IsBusy ? ("busy", "Another operation is still running.") : refusal();
            if (refused is { } reason)
            {
                ShowFailure(reason.Code, reason.Diagnostic);
                return OperationResult<T>.Failure(reason.Code, reason.Diagnostic);
            }
            operation = _operation = new CancellationTokenSource();
            IsBusy = true;
            ErrorCode = null;
            Progress = null;
        }

        OperationResult<T> result;
        try
        {
            result = await work(operation.Token);
        }
        catch (OperationCanceledException) when (operation.IsCancellationRequested)
        {
            result = OperationResult<T>.Failure("cancelled", "The operation was cancelled.");
        }
        catch (Exception exception)
        {
            result = OperationResult<T>.Failure("unexpected_error", exception.Message);
        }
        // Whatever a service reports once the user has cancelled, the outcome is the cancellation.
        if (!result.IsSuccess && operation.IsCancellationRequested && result.ErrorCode != "cancelled")
            result = OperationResult<T>.Failure("cancelled", result.Diagnostic);

        lock (_gate)
        {
            _operation = null;
            State = Settled(settle(result));
            IsBusy = false;
            ErrorCode = result.IsSuccess || result.ErrorCode == UpToDate ? null : result.ErrorCode ?? "unknown";
            Diagnostic = result.Diagnostic;
        }
        return result;
    }

    /// <summary>
    /// Corrects a state an operation returns to for device changes made while it ran: Ready needs
    /// a probed device still attached, Scanning ends once a device is listed.
    /// </summary>
    private ConnectionWorkflowState Settled(ConnectionWorkflowState wanted) => wanted switch
    {
        ConnectionWorkflowState.Ready when DeviceInfo is null => ConnectionWorkflowState.Disconnected,
        ConnectionWorkflowState.Scanning when Devices.Count > 0 => ConnectionWorkflowState.DeviceFound,
        _ => wanted,
    };

    private void ShowFailure(string code, string diagnostic)
    {
        ErrorCode = code;
        Diagnostic = diagnostic;
    }

    /// <summary>
    /// Replaces the package list, keeping the selection by Id (new records never equal the old
    /// ones) or selecting <paramref name="selectId"/>, else the first package. The selection is
    /// set before the list so a picker rebuilt from the list finds it.
    /// </summary>
    private async Task ReloadFirmwareAsync(string? selectId)
    {
        List<FirmwarePackage> packages = [.. await _repository.ListAsync(CancellationToken.None)];
        var id = selectId ?? SelectedFirmware?.Id;
        SelectedFirmware = packages.FirstOrDefault(package => package.Id == id) ?? packages.FirstOrDefault();
        FirmwarePackages = packages;
    }

    private async Task WatchDevicesAsync(CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var change in _discovery.WatchAsync(cancellationToken))
                lock (_gate) Apply(change);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            lock (_gate) ShowFailure("device_scan_failed", exception.Message);
        }
    }

    /// <summary>
    /// Applies one discovery change. The selection changes before the list is published, so a
    /// picker rebuilt from the list can restore it.
    /// </summary>
    private void Apply(SerialDeviceChange change)
    {
        var device = change.Device;
        var others = Devices.Where(listed => listed.PortName != device.PortName);
        if (change.Kind == SerialDeviceChangeKind.Disconnected)
        {
            if (SelectedDevice?.PortName == device.PortName)
            {
                DeviceInfo = null;
                SelectDevice(null);
                // A running operation fails on its own and settles the state when it ends.
                if (!IsBusy)
                    State = ConnectionWorkflowState.Disconnected;
            }
            Devices = [.. others];
            if (Devices.Count == 0 && State == ConnectionWorkflowState.DeviceFound)
                State = ConnectionWorkflowState.Scanning;
            return;
        }

        if (SelectedDevice is null && device.IsLikelyUsbSerial)
            SelectDevice(device);
        Devices = [.. others, device];
        if (State is ConnectionWorkflowState.Scanning or ConnectionWorkflowState.Disconnected)
            State = ConnectionWorkflowState.DeviceFound;
    }

    /// <summary>Call under the lock. A probe result only holds for the port it came from.</summary>
    private void SelectDevice(SerialDevice? device)
    {
        if (!Set(ref _selectedDevice, device, nameof(SelectedDevice)))
            return;
        if (DeviceInfo is not null && DeviceInfo.SerialDevice.PortName != device?.PortName && !IsBusy)
        {
            DeviceInfo = null;
            State = ConnectionWorkflowState.DeviceFound;
        }
    }

    private bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    /// <summary>
    /// Sets Progress on the reporting thread; Progress&lt;T&gt; would post to a captured
    /// SynchronizationContext and could arrive after the operation ended.
    /// </summary>
    private sealed class ProgressSink(ConnectingViewModel owner) : IProgress<FlashProgress>
    {
        public void Report(FlashProgress value) => owner.Progress = value;
    }
}
