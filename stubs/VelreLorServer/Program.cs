// Stand-in for the VelreLor API and firmware server, for tests and runs by hand: starts the
// stand-in on 127.0.0.1 until Ctrl+C and prints each verification code it "sends".
namespace VelreLor.Stubs.Server;

internal static class Program
{
    private const string Usage = "usage: dotnet run --project stubs/VelreLorServer -- --firmware PATH [--version 1.1.0] [--port 5080]";

    public static async Task<int> Main(string[] args)
    {
        string? firmware = null;
        var version = "1.1.0";
        var port = 5080;
        for (var index = 0; index + 1 < args.Length; index += 2)
        {
            switch (args[index])
            {
                case "--firmware": firmware = args[index + 1]; break;
                case "--version": version = args[index + 1]; break;
                case "--port": port = int.Parse(args[index + 1]); break;
                default: Console.Error.WriteLine(Usage); return 2;
            }
        }
        if (firmware is null || args.Length % 2 != 0)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        await using var server = await StandInServer.StartAsync(firmware, version, port);
        Console.WriteLine($"VelreLor stand-in server on {server.BaseAddress} serving firmware {version}; Ctrl+C stops it.");
        await server.WaitForShutdownAsync();
        return 0;
    }
}
