using System.Diagnostics;
using System.Text;

namespace VelreLor.Services;

/// <summary>
/// Runs a helper and hands its stdout and stderr lines to the caller as they arrive. The streams
/// are read by hand because esptool redraws its progress bar with '\r' on one line, which a line
/// reader would only deliver when the bar finishes; '\r' and '\n' both end a line here, and empty
/// lines are dropped.
/// </summary>
public sealed class EspToolProcessRunner : IProcessRunner
{
    public async Task<ProcessRunResult> RunAsync(string executable, IReadOnlyList<string> arguments, TimeSpan timeout, Action<string>? onLine, CancellationToken cancellationToken)
    {
        var info = new ProcessStartInfo
        {
            FileName = executable,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var argument in arguments)
        {
            info.ArgumentList.Add(argument);
        }

        var lines = new List<string>();
        void Add(string line)
        {
            // One lock for both streams, so onLine is never called from two threads at once.
            lock (lines)
            {
                lines.Add(line);
                onLine?.Invoke(line);
            }
        }

        // A start failure (missing file, wrong architecture) throws from here to the caller.
        using var process = Process.Start(info)!;
        var stdout = PumpAsync(process.StandardOutput, Add);
        var stderr = PumpAsync(process.StandardError, Add);

        using var timeoutSource = new CancellationTokenSource(timeout);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);
        try
        {
            await Task.WhenAll(process.WaitForExitAsync(linked.Token), stdout, stderr).WaitAsync(linked.Token);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            await process.WaitForExitAsync(CancellationToken.None);
            // The killed tree closes its pipes, so the pumps finish with what was printed.
            await Task.WhenAll(stdout, stderr);
            cancellationToken.ThrowIfCancellationRequested();
            return new ProcessRunResult(-1, Joined(lines), TimedOut: true);
        }

        return new ProcessRunResult(process.ExitCode, Joined(lines), TimedOut: false);
    }

    private static async Task PumpAsync(StreamReader reader, Action<string> add)
    {
        var buffer = new char[4096];
        var line = new StringBuilder();
        int count;
        while ((count = await reader.ReadAsync(buffer)) > 0)
        {
            for (var i = 0; i < count; i++)
            {
                if (buffer[i] is '\r' or '\n')
                {
                    Flush();
                }
                else
                {
                    line.Append(buffer[i]);
                }
            }
        }

        Flush();

        void Flush()
        {
            if (line.Length > 0)
            {
                add(line.ToString());
                line.Clear();
            }
        }
    }

    private static string Joined(List<string> lines)
    {
        lock (lines)
        {
            return string.Join('\n', lines);
        }
    }
}
