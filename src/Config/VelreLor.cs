/*
 * Holds the shared constants, progress and workflow enumerations, and service contracts for a tool
 * that watches serial devices, probes them, backs up and writes their flash, manages local
 * firmware packages, and registers users with a remote API. The contracts link through their
 * types: a probe turns a SerialDevice into the DeviceInfo that reading and writing need, and the
 * API and upload report queue carry the same email, MAC address and firmware version values. Most
 * async members take a CancellationToken and return an OperationResult.
 */
namespace VelreLor.Config
{
	/// <summary>
	/// The two version strings match the newsletterConsentVersion and privacyPolicyVersion
	/// parameters of IVelreLorApiClient.RegisterAsync, so each one identifies which text a
	/// registration's consent refers to.
	/// </summary>
	public static class AppConstants
	{
		public const string ApiBaseUrl = "https://api.grill-service.example/api/";
		public const string NewsletterConsentVersion = "newsletter-v1-2026-08-13";
		public const string PrivacyPolicyVersion = "privacy-v2-2026-08-17";
	}
}

namespace VelreLor.Models
{
	/// <summary>
	/// The members run in the order of a flash session, from connecting to completion. Inserting a
	/// member shifts the integer value of every member after it, which matters wherever these
	/// values are stored or compared as numbers.
	/// </summary>
	public enum FlashStage
	{
		Connecting,
		Probing,
		Reading,
		Erasing,
		Writing,
		Verifying,
		Resetting,
		Completed,
	}
}

namespace VelreLor.Services
{
	/// <summary>
	/// Tags each SerialDeviceChange that WatchAsync yields, so a subscriber can tell a connect or a
	/// disconnect from the Initial kind.
	/// </summary>
	public enum SerialDeviceChangeKind
	{
		Initial,
		Connected,
		Disconnected,
	}
	/// <summary>
	/// GetAsync may yield null and SetAsync accepts null, so callers must treat a missing token as
	/// a normal case. Clear is the only synchronous member.
	/// </summary>
	public interface IAppSessionStore
	{
		global::System.Threading.Tasks.Task<global::System.String?> GetAsync ();
		global::System.Threading.Tasks.Task SetAsync (global::System.String? token);
		void Clear ();
	}
	/// <summary>
	/// The path is nullable, so callers must handle the case where no executable is returned.
	/// </summary>
	public interface IEspToolLocator
	{
		global::System.String? GetExecutablePath ();
	}
	/// <summary>
	/// ProbeAsync is the only member that accepts a SerialDevice and the only one that produces a
	/// DeviceInfo. Reading and writing both require a DeviceInfo, so a successful probe has to come
	/// before either of them.
	/// </summary>
	public interface IEspToolService
	{
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult<global::VelreLor.Models.DeviceInfo>> ProbeAsync (global::VelreLor.Models.SerialDevice device, global::System.IProgress<global::VelreLor.Models.FlashProgress> progress, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> ReadFlashAsync (global::VelreLor.Models.DeviceInfo device, global::System.String destinationPath, global::System.IProgress<global::VelreLor.Models.FlashProgress> progress, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> WriteFirmwareAsync (global::VelreLor.Models.DeviceInfo device, global::VelreLor.Models.FirmwarePackage package, global::System.IProgress<global::VelreLor.Models.FlashProgress> progress, global::System.Threading.CancellationToken cancellationToken);
	}
	/// <summary>
	/// CreatePartialBackupPath yields a path that ReadFlashAsync can fill. CommitBackupAsync then
	/// returns the final path, or DiscardPartialBackupAsync removes the partial file. Pass the same
	/// device and timestamp to both the create and the commit calls.
	/// </summary>
	public interface IFirmwareRepository
	{
		global::System.Threading.Tasks.Task<global::System.Collections.Generic.IReadOnlyList<global::VelreLor.Models.FirmwarePackage>> ListAsync (global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult<global::VelreLor.Models.FirmwarePackage>> ValidateAsync (global::VelreLor.Models.FirmwarePackage package, global::System.Threading.CancellationToken cancellationToken);
		global::System.String CreatePartialBackupPath (global::VelreLor.Models.DeviceInfo device, global::System.DateTimeOffset timestamp);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult<global::System.String>> CommitBackupAsync (global::System.String partialPath, global::VelreLor.Models.DeviceInfo device, global::System.DateTimeOffset timestamp, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task DiscardPartialBackupAsync (global::System.String partialPath);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult<global::VelreLor.Models.FirmwarePackage>> ImportCandidateAsync (global::System.String sourcePath, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> DeleteAsync (global::VelreLor.Models.FirmwarePackage package, global::System.Threading.CancellationToken cancellationToken);
	}
	/// <summary>
	/// detectedCountry is the only nullable argument. Each method returns an OperationResult that
	/// callers must check.
	/// </summary>
	public interface IVelreLorApiClient
	{
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult<global::VelreLor.Services.UserCheckResult>> CheckUserAsync (global::System.String email, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> RegisterAsync (global::System.String name, global::System.String email, global::System.String selectedCountry, global::System.String? detectedCountry, global::System.Boolean newsletterConsent, global::System.String newsletterConsentVersion, global::System.String appVersion, global::System.String privacyPolicyVersion, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> SendVerificationCodeAsync (global::System.String email, global::System.String selectedCountry, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> VerifyCodeAsync (global::System.String email, global::System.String code, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult> ReportUploadAsync (global::System.String email, global::System.String macAddress, global::System.String firmwareVersion, global::System.Threading.CancellationToken cancellationToken);
	}
	/// <summary>
	/// The timeout bounds a single run, separate from cancellation. onLine is optional and receives
	/// the output one string at a time.
	/// </summary>
	public interface IProcessRunner
	{
		global::System.Threading.Tasks.Task<global::VelreLor.Services.ProcessRunResult> RunAsync (global::System.String executable, global::System.Collections.Generic.IReadOnlyList<global::System.String> arguments, global::System.TimeSpan timeout, global::System.Action<global::System.String>? onLine, global::System.Threading.CancellationToken cancellationToken);
	}
	public interface IRemoteFirmwareService
	{
		global::System.Threading.Tasks.Task<global::VelreLor.Models.OperationResult<global::VelreLor.Models.FirmwarePackage>> DownloadLatestAsync (global::System.Threading.CancellationToken cancellationToken);
	}
	public interface ISerialDeviceDiscovery
	{
		global::System.Collections.Generic.IAsyncEnumerable<global::VelreLor.Services.SerialDeviceChange> WatchAsync (global::System.Threading.CancellationToken cancellationToken);
	}
	/// <summary>
	/// EnqueueAndFlushAsync takes the same email, MAC address and firmware version as
	/// ReportUploadAsync.
	/// </summary>
	public interface IUploadReportQueue
	{
		global::System.Threading.Tasks.Task EnqueueAndFlushAsync (global::System.String email, global::System.String macAddress, global::System.String firmwareVersion, global::System.Threading.CancellationToken cancellationToken);
		global::System.Threading.Tasks.Task FlushAsync (global::System.Threading.CancellationToken cancellationToken);
	}

}

namespace VelreLor.ViewModels
{
	/// <summary>
	/// DownloadingFirmware is declared last, so member order does not follow the workflow sequence.
	/// Adding members at the end keeps the existing integer values unchanged.
	/// </summary>
	public enum ConnectionWorkflowState
	{
		Scanning,
		DeviceFound,
		Probing,
		Ready,
		BackingUp,
		Flashing,
		Succeeded,
		Failed,
		Disconnected,
		DownloadingFirmware,
	}
}
