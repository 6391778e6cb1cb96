using IxtaVel.App.ViewModels;
using Serilog;

namespace IxtaVel.App.Services;

/// <summary>
/// The --selftest run: opens the target episode, lets the player load, and takes the screenshot
/// series into the output folder. The result is the process exit code.
/// </summary>
public static class SelfTest
{
    public static async Task<int> RunAsync(MainViewModel vm, MainWindow window, string target, string outDir)
    {
        if (!Directory.Exists(target))
        {
            Log.Error("self-test: no episode folder {Target}", target);
            return 2;
        }

        try
        {
            vm.Open(target);
            if (!vm.HasEpisode)
            {
                Log.Error("self-test: episode {Target} did not open", target);
                return 1;
            }
            await Screenshots.RunAsync(window, vm, outDir);
            Log.Information("self-test: screenshots of {Target} in {Dir}", target, outDir);
            return 0;
        }
        catch (Exception error) when (error is IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            Log.Error(error, "self-test of {Target} failed", target);
            return 1;
        }
    }
}
