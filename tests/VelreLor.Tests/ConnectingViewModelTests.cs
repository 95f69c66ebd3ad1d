/*
 * Drives ConnectingViewModel through the same public calls the page makes and checks its state,
 * error code and busy flag after each one. Two tests build it with FakeEspTool and DispatchProxy
 * recorders for every other service; they end by asserting the shared call list is empty, which
 * shows that refusals and cancelling never reach those services. The third test builds it with
 * real services and a RecordingDiscovery, then creates and deletes port files while polling with
 * Until. The class is in the collection named by TestPlatform.SessionCollection, so xUnit runs it
 * apart from the other classes in that collection.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using VelreLor.Models;
using VelreLor.Services;
using VelreLor.ViewModels;
using DeviceInfo = VelreLor.Models.DeviceInfo;

namespace VelreLor.Tests;

/// <summary>
/// J4, J7 and J12 through ConnectingViewModel as ConnectingPage drives it: with the real device
/// discovery, and with a fake esptool for refusals and cancelling.
/// </summary>
[Collection(TestPlatform.SessionCollection)]
public sealed class ConnectingViewModelTests : IDisposable
{
    /// <summary>
    /// The bundled Firmware folder next to the test binaries, which the real repository and remote
    /// service use as their factory directory.
    /// </summary>
    private static readonly string FactoryDirectory = Path.Combine(AppContext.BaseDirectory, "Firmware");
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder, and Dispose
    /// removes it afterwards.
    /// </summary>
    private readonly string _folder = TestPlatform.NewFolder();

    public void Dispose() => TestPlatform.DeleteFolderAndFlash(_folder);

    [Fact]
    public async Task J7_FlashIsRefusedUntilAProbeMadeTheDeviceReadyAndAPackageIsSelected()
    {
        // The first probe fails with this code and text, and the test then expects both to show up
        // unchanged in ErrorCode and Diagnostic.
        var espTool = new FakeEspTool { Probe = OperationResult<DeviceInfo>.Failure("port_busy", "[Errno 16] Resource busy") };
        // Shared by all four recorder proxies; any call to discovery, repository, remote service
        // or upload queue adds its method name here.
        var untouched = new List<string>();
        var viewModel = FakeViewModel(espTool, untouched);

        Assert.Equal("not_ready", (await viewModel.FlashAsync()).ErrorCode);

        // A manual port sets SelectedDevice without going through discovery, which here is a
        // recorder.
        viewModel.SelectManualPort("/dev/cu.usbserial-7");
        Assert.Equal("port_busy", (await viewModel.ProbeAsync()).ErrorCode);
        Assert.Equal((ConnectionWorkflowState.Failed, "port_busy", "[Errno 16] Resource busy"), (viewModel.State, viewModel.ErrorCode, viewModel.Diagnostic));
        Assert.Equal("not_ready", (await viewModel.FlashAsync()).ErrorCode);
        Assert.Equal("not_ready", (await viewModel.BackupAsync()).ErrorCode);

        // 4 << 20 is 4,194,304 bytes, that is 4 MiB of flash, and the device is the one already
        // selected, so the next probe makes the view model Ready.
        espTool.Probe = OperationResult<DeviceInfo>.Success(new DeviceInfo(viewModel.SelectedDevice!, "ESP32", 4 << 20, "24:0a:c4:12:34:56", 115200));
        Assert.True((await viewModel.ProbeAsync()).IsSuccess);
        Assert.Equal((ConnectionWorkflowState.Ready, (string?)null), (viewModel.State, viewModel.ErrorCode));
        // Once Ready but with no package chosen, the refusal changes the error code but leaves the
        // state at Ready rather than Failed.
        Assert.Equal("no_firmware_selected", (await viewModel.FlashAsync()).ErrorCode);
        Assert.Equal(ConnectionWorkflowState.Ready, viewModel.State);

        // Only the two probes reached esptool, so each refused flash or backup stopped before any
        // read or write call.
        Assert.Equal(["probe", "probe"], espTool.Calls);
        Assert.Empty(untouched);
    }

    [Fact]
    public async Task J12_CancelEndsTheRunningProbeAsCancelledAndRefusesASecondOperationMeanwhile()
    {
        // Hang keeps the fake probe waiting until its token is cancelled, which holds the view
        // model busy for as long as the test needs.
        var espTool = new FakeEspTool { Hang = true };
        var untouched = new List<string>();
        var viewModel = FakeViewModel(espTool, untouched);
        viewModel.SelectManualPort("/dev/cu.usbserial-7");

        // Not awaited: the assertions below run while the probe is still pending, so IsBusy and
        // Probing must already be set when the call returns its task.
        var probing = viewModel.ProbeAsync();
        Assert.Equal((true, ConnectionWorkflowState.Probing), (viewModel.IsBusy, viewModel.State));
        // While busy, the import is refused with busy before it reaches the repository, and that
        // is why the recorder list stays empty.
        Assert.Equal("busy", (await viewModel.ImportAsync("/tmp/any.bin")).ErrorCode);

        viewModel.CancelOperation();
        // The 10 s bound makes a cancel that never arrives fail with a timeout rather than hang
        // the test run.
        var result = await probing.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal("cancelled", result.ErrorCode);
        Assert.Equal(("cancelled", ConnectionWorkflowState.Failed, false), (viewModel.ErrorCode, viewModel.State, viewModel.IsBusy));
        Assert.Empty(untouched);
    }

    [Fact]
    public async Task J4_PortsPresentAtStartConnectedLaterAndRemovedAreTrackedAndTheSelectedOneGoing()
    {
        // Eight hex characters from a new GUID make the port names unique to this run, and the
        // final check keeps only changes that carry this tag.
        var tag = Guid.NewGuid().ToString("N")[..8];
        var first = $"/dev/cu.usbserial-velrelortest{tag}a";
        var second = $"/dev/cu.usbserial-velrelortest{tag}b";
        var discovery = new RecordingDiscovery();
        using var http = new HttpClient();
        var viewModel = RealViewModel(discovery, http);
        try
        {
            // Created before InitializeAsync, so the first port is expected in the Initial
            // snapshot and not as a Connected change.
            File.WriteAllText(first, "");
            await viewModel.InitializeAsync();
            await Until(() => viewModel.Devices.Any(device => device.PortName == first));
            Assert.Equal((first, ConnectionWorkflowState.DeviceFound), (viewModel.SelectedDevice?.PortName, viewModel.State));

            File.WriteAllText(second, "");
            await Until(() => viewModel.Devices.Any(device => device.PortName == second));
            // A port that appears later does not take over the selection from the first one.
            Assert.Equal(first, viewModel.SelectedDevice?.PortName);

            File.Delete(first);
            await Until(() => viewModel.Devices.All(device => device.PortName != first));
            // Removing the selected port clears the selection and sets Disconnected.
            Assert.Equal(((SerialDevice?)null, ConnectionWorkflowState.Disconnected), (viewModel.SelectedDevice, viewModel.State));

            Assert.Equal(
                [(SerialDeviceChangeKind.Initial, first), (SerialDeviceChangeKind.Connected, second), (SerialDeviceChangeKind.Disconnected, first)],
                discovery.Changes.Where(change => change.Device.PortName.Contains(tag)).Select(change => (change.Kind, change.Device.PortName)));
        }
        finally
        {
            // Runs even after a failed assertion; File.Delete does not throw for a file that is
            // already gone.
            viewModel.CancelOperation();
            File.Delete(first);
            File.Delete(second);
        }
    }

    private ConnectingViewModel RealViewModel(ISerialDeviceDiscovery discovery, HttpClient http) =>
        new(discovery,
            new EspToolService(new EspToolProcessRunner(), new EspToolLocator(AppContext.BaseDirectory)),
            new FirmwareRepository(FactoryDirectory, _folder),
            new RemoteFirmwareService(http, _folder, FactoryDirectory),
            new UploadReportQueue(new VelreLorApiClient(http, new AppSessionStore()), _folder),
            "owner@example.com");

    /// <summary>A view model whose services other than esptool record any call into <paramref name="calls"/>.</summary>
    private static ConnectingViewModel FakeViewModel(IEspToolService espTool, List<string> calls) =>
        new(Untouched<ISerialDeviceDiscovery>(calls), espTool, Untouched<IFirmwareRepository>(calls),
            Untouched<IRemoteFirmwareService>(calls), Untouched<IUploadReportQueue>(calls), "owner@example.com");

    private static T Untouched<T>(List<string> calls) where T : class
    {
        // Every call on the returned T goes to CallRecorder.Invoke; the cast through object is
        // needed because the proxy is typed as T.
        var proxy = DispatchProxy.Create<T, CallRecorder>();
        ((CallRecorder)(object)proxy).Calls = calls;
        return proxy;
    }

    /// <summary>
    /// Polls every 50 ms and fails once 10,000 ms have gone by, which is after 200 checks that all
    /// come back false.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            Assert.True(waited < 10_000, "The device change did not arrive within 10 seconds.");
            await Task.Delay(50);
        }
    }

    public class CallRecorder : DispatchProxy
    {
        public List<string> Calls { get; set; } = [];

        /// <summary>
        /// Records the method name and returns null for every call, so the tests only work as long
        /// as the view model calls none of these services.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            // Locks the list because it is shared by all the proxies.
            lock (Calls) Calls.Add(targetMethod!.Name);
            return null;
        }
    }

    private sealed class FakeEspTool : IEspToolService
    {
        public List<string> Calls { get; } = [];
        /// <summary>
        /// Default result when a test sets nothing; J7 replaces it before each probe.
        /// </summary>
        public OperationResult<DeviceInfo> Probe { get; set; } = OperationResult<DeviceInfo>.Failure("unused");
        public bool Hang { get; init; }

        public async Task<OperationResult<DeviceInfo>> ProbeAsync(SerialDevice device, IProgress<FlashProgress> progress, CancellationToken cancellationToken)
        {
            Calls.Add("probe");
            // When the token is cancelled, Task.Delay throws TaskCanceledException, so a hanging
            // probe ends with an exception and never returns Probe.
            if (Hang) await Task.Delay(Timeout.Infinite, cancellationToken);
            return Probe;
        }

        /// <summary>
        /// Read and write only record their call, so that J7 can show they were never reached.
        /// </summary>
        public Task<OperationResult> ReadFlashAsync(DeviceInfo device, string destinationPath, IProgress<FlashProgress> progress, CancellationToken cancellationToken)
        {
            Calls.Add("read");
            return Task.FromResult(OperationResult.Failure("unused"));
        }

        public Task<OperationResult> WriteFirmwareAsync(DeviceInfo device, FirmwarePackage package, IProgress<FlashProgress> progress, CancellationToken cancellationToken)
        {
            Calls.Add("write");
            return Task.FromResult(OperationResult.Failure("unused"));
        }
    }

    /// <summary>The real discovery, keeping each change it hands to the view model.</summary>
    private sealed class RecordingDiscovery : ISerialDeviceDiscovery
    {
        private readonly SerialDeviceDiscovery _inner = new();
        /// <summary>
        /// A concurrent queue, because the test reads it while the watch loop may still be adding
        /// changes.
        /// </summary>
        public ConcurrentQueue<SerialDeviceChange> Changes { get; } = new();

        /// <summary>
        /// EnumeratorCancellation lets a token given through WithCancellation reach this parameter,
        /// which is then handed to the real discovery.
        /// </summary>
        public async IAsyncEnumerable<SerialDeviceChange> WatchAsync([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (var change in _inner.WatchAsync(cancellationToken))
            {
                // The change is stored before it is yielded, so it is already recorded by the time
                // the view model reacts to it.
                Changes.Enqueue(change);
                yield return change;
            }
        }
    }
}
