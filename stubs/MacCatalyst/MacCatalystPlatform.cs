// Stand-in for the Mac Catalyst platform side of MAUI, compiled only into the plain net10.0 build:
// Preferences (a JSON file), SecureStorage (memory), FileSystem (app data folder, app package files
// from the output folder), AppInfo, the dispatcher and the main thread, the application handler
// whose MauiContext holds MauiProgram's services, handlers for the window and its pages, and the
// dialogs the pages open: alerts, the file picker, the share sheet and the clipboard, each answered
// as the caller says. Nothing is drawn.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace VelreLor.Stubs;

public static class MacCatalystPlatform
{
    private static readonly object Gate = new();
    private static bool _installed;
    private const string AlertServiceKey = "Microsoft.Maui.Controls.DisplayAlert";

    /// <summary>Every alert a page has shown (title, message, accept, cancel), oldest first.</summary>
    public static ConcurrentQueue<AlertArguments> Alerts { get; } = new();

    /// <summary>The answers to the next two-button alerts; with none queued the cancel button is chosen.</summary>
    public static ConcurrentQueue<bool> AlertAnswers { get; } = new();

    /// <summary>The file the next pick returns; null is a dismissed picker.</summary>
    public static string? NextPickedFile { get; set; }

    /// <summary>The path of every file handed to the share sheet.</summary>
    public static ConcurrentQueue<string> SharedFiles { get; } = new();

    /// <summary>Installs the platform services once per process; later calls keep the first folder.</summary>
    public static void Install(string appDataDirectory)
    {
        lock (Gate)
        {
            if (_installed) return;
            Directory.CreateDirectory(appDataDirectory);
            SetDefault(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(appDataDirectory, "preferences.json")));
            SetDefault(typeof(SecureStorage), "SetDefault", new MemorySecureStorage());
            SetDefault(typeof(FileSystem), "SetCurrent", new AppFileSystem(appDataDirectory));
            SetDefault(typeof(AppInfo), "SetCurrent", new MacAppInfo());
            var dialogs = new Dialogs();
            SetDefault(typeof(FilePicker), "SetDefault", dialogs);
            SetDefault(typeof(Share), "SetDefault", dialogs);
            SetDefault(typeof(Clipboard), "SetDefault", dialogs);
            DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
                .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(action => action())]);
            _installed = true;
        }
    }

    /// <summary>Does what the Mac host does at launch: attaches the handler and lets the App create its window.</summary>
    public static Window Start(MauiApp mauiApp)
    {
        var context = new MauiContext(new AlertServices(mauiApp.Services));
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        ((Element)application).Handler = new HandlerStandIn(context);
        var window = (Window)application.CreateWindow(new ActivationState(context));
        // A page shows alerts only once it and its window have handlers.
        window.Handler = new HandlerStandIn(context);
        window.DescendantAdded += (_, e) => { if (e.Element is Page page) page.Handler ??= new HandlerStandIn(context); };
        foreach (var page in window.Page!.Navigation.NavigationStack.Append(window.Page))
            page.Handler ??= new HandlerStandIn(context);
        if (window.Page is NavigationPage navigation) ((IPageController)navigation.CurrentPage).SendAppearing();
        return window;
    }

    private static void SetDefault(Type type, string method, object implementation) =>
        type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);

    private sealed class FilePreferences(string path) : IPreferences
    {
        private readonly object _lock = new();

        public bool ContainsKey(string key, string? sharedName = null) => Read().ContainsKey(key);

        public void Remove(string key, string? sharedName = null) => Update(values => values.Remove(key));

        public void Clear(string? sharedName = null) => Update(values => values.Clear());

        public void Set<T>(string key, T value, string? sharedName = null) => Update(values =>
        {
            if (value is null) values.Remove(key);
            else values[key] = value is DateTime date ? date.ToBinary().ToString(CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture)!;
        });

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            if (!Read().TryGetValue(key, out var text)) return defaultValue;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private Dictionary<string, string> Read()
        {
            lock (_lock)
                return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? [] : [];
        }

        private void Update(Action<Dictionary<string, string>> change)
        {
            lock (_lock)
            {
                var values = Read();
                change(values);
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }
    }

    private sealed class MemorySecureStorage : ISecureStorage
    {
        private readonly Dictionary<string, string> _values = [];

        public Task<string?> GetAsync(string key)
        {
            lock (_values) return Task.FromResult(_values.TryGetValue(key, out var value) ? value : null);
        }

        public Task SetAsync(string key, string value)
        {
            lock (_values) _values[key] = value;
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            lock (_values) return _values.Remove(key);
        }

        public void RemoveAll()
        {
            lock (_values) _values.Clear();
        }
    }

    private sealed class AppFileSystem(string appDataDirectory) : IFileSystem
    {
        public string CacheDirectory => Path.Combine(appDataDirectory, "Caches");

        public string AppDataDirectory => appDataDirectory;

        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    private sealed class MacAppInfo : IAppInfo
    {
        public string PackageName => "com.velrelor.firmwareloader";
        public string Name => "VelreLor";
        public string VersionString => "2.0";
        public Version Version => new(2, 0);
        public string BuildString => "2";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() { }
    }

    /// <summary>One dispatcher that runs work at once on the calling thread.</summary>
    private sealed class InlineDispatcherProvider : IDispatcherProvider, IDispatcher
    {
        public IDispatcher? GetForCurrentThread() => this;

        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timers run without a screen.");
    }

    /// <summary>
    /// The handler of the application, the window and each page: nothing is drawn, and a navigation
    /// request is finished at once with the stack it asks for.
    /// </summary>
    private sealed class HandlerStandIn(IMauiContext context) : IViewHandler
    {
        public object? PlatformView => null;
        public object? ContainerView => null;
        public bool HasContainer { get; set; }
        public IElement? VirtualView { get; private set; }
        IView? IViewHandler.VirtualView => VirtualView as IView;
        public IMauiContext? MauiContext { get; private set; } = context;
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
        public void DisconnectHandler() => VirtualView = null;

        public void Invoke(string command, object? args)
        {
            if (command == nameof(IStackNavigation.RequestNavigation) && VirtualView is IStackNavigation navigation)
                navigation.NavigationFinished(((NavigationRequest)args!).NavigationStack);
        }
    }

    /// <summary>MauiProgram's services, plus the alert dialog a window looks up under MAUI's key.</summary>
    private sealed class AlertServices(IServiceProvider inner) : IKeyedServiceProvider
    {
        private static readonly Func<Page, AlertArguments, Task<bool>> ShowAlert = (_, alert) =>
        {
            Alerts.Enqueue(alert);
            return Task.FromResult(alert.Accept is not null && AlertAnswers.TryDequeue(out var answer) && answer);
        };

        public object? GetService(Type serviceType) => inner.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            AlertServiceKey.Equals(serviceKey) ? ShowAlert : ((IKeyedServiceProvider)inner).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} under {serviceKey}.");
    }

    /// <summary>The file picker, share sheet and clipboard, answered from the members above.</summary>
    private sealed class Dialogs : IFilePicker, IShare, IClipboard
    {
        private string? _clipboardText;

        public Task<FileResult?> PickAsync(PickOptions? options = null)
        {
            var path = NextPickedFile;
            NextPickedFile = null;
            return Task.FromResult(path is null ? null : new FileResult(path));
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            SharedFiles.Enqueue(request.File!.FullPath);
            return Task.CompletedTask;
        }

        public Task SetTextAsync(string? text)
        {
            _clipboardText = text;
            return Task.CompletedTask;
        }

        public Task<string?> GetTextAsync() => Task.FromResult(_clipboardText);

        public bool HasText => _clipboardText is not null;

        public event EventHandler<EventArgs>? ClipboardContentChanged { add { } remove { } }

        public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) => throw new NotSupportedException();

        public Task RequestAsync(ShareTextRequest request) => throw new NotSupportedException();

        public Task RequestAsync(ShareMultipleFilesRequest request) => throw new NotSupportedException();
    }
}
