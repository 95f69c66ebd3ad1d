/*
 * Keeps pending upload reports in a JSON file under the app data directory and sends them through
 * the API client in stored order. Every read-modify-write of that file runs inside a single-permit
 * semaphore, so enqueues and flushes on one instance do not interleave. EnqueueAndFlushAsync
 * appends under the gate, releases it, then calls FlushAsync, which takes it again. Writes go to a
 * side file that is then moved over the queue file.
 */
using System.Text.Json;

namespace VelreLor.Services;

public sealed class UploadReportQueue : IUploadReportQueue
{
    private readonly IVelreLorApiClient _apiClient;
    private readonly string _queuePath;
    /// <summary>
    /// One permit; this serializes access only among callers of this instance.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public UploadReportQueue(IVelreLorApiClient apiClient, string appDataDirectory)
    {
        _apiClient = apiClient;
        _queuePath = Path.Combine(appDataDirectory, "Telemetry", "pending-uploads.json");
    }

    public async Task EnqueueAndFlushAsync(string email, string macAddress, string firmwareVersion, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var reports = await ReadAsync(cancellationToken);
            reports.Add(new PendingUpload(
                Guid.NewGuid(),
                email,
                macAddress,
                firmwareVersion,
                DateTimeOffset.UtcNow));
            await WriteAsync(reports, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }

        // The gate is released before this call because SemaphoreSlim is not reentrant, and taking
        // it again while held would hang.
        await FlushAsync(cancellationToken);
    }

    public async Task FlushAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var reports = await ReadAsync(cancellationToken);
            // An empty queue returns without rewriting the file.
            if (reports.Count == 0)
            {
                return;
            }

            // If every report succeeds, this stays empty and an empty array is written.
            var remaining = new List<PendingUpload>();
            foreach (var report in reports)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = await _apiClient.ReportUploadAsync(
                    report.Email,
                    report.MacAddress,
                    report.FirmwareVersion,
                    cancellationToken);

                if (!result.IsSuccess)
                {
                    remaining.Add(report);
                    // On the first failure, the failed report and everything after it are kept in
                    // order; e.g. [A, B, C] with B failing sends A and keeps [B, C].
                    remaining.AddRange(reports.SkipWhile(item => item.Id != report.Id).Skip(1));
                    break;
                }
            }

            await WriteAsync(remaining, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<List<PendingUpload>> ReadAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(_queuePath))
        {
            // A missing file, or JSON that deserializes to null, is treated as an empty queue.
            return [];
        }

        await using var stream = File.OpenRead(_queuePath);
        return await JsonSerializer.DeserializeAsync<List<PendingUpload>>(stream, cancellationToken: cancellationToken) ?? [];
    }

    private async Task WriteAsync(IReadOnlyCollection<PendingUpload> reports, CancellationToken cancellationToken)
    {
        var directory = Path.GetDirectoryName(_queuePath)!;
        Directory.CreateDirectory(directory);
        // Serializing to a side file first means an interrupted write leaves the previous queue
        // file in place.
        var partial = _queuePath + ".partial";

        await using (var stream = new FileStream(
            partial,
            FileMode.Create,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 80 * 1024,
            options: FileOptions.Asynchronous))
        {
            await JsonSerializer.SerializeAsync(stream, reports, cancellationToken: cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }

        File.Move(partial, _queuePath, overwrite: true);
    }

    /// <summary>
    /// Id lets FlushAsync locate the failed entry within the list it read.
    /// </summary>
    private sealed record PendingUpload(
        Guid Id,
        string Email,
        string MacAddress,
        string FirmwareVersion,
        DateTimeOffset CreatedAt);
}
