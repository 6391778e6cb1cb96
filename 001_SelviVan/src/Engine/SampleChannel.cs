using SelviVan.Processes;

namespace SelviVan.Engine;

/// <summary>
/// Ships a complete working channel, ready to render, beside the user's own channels.
/// </summary>
public static class SampleChannel
{
	public const string Name = "Kênh mẫu";

	/// <summary>Create the working folders and copy the sample beside the user's own channels, unless this machine already has its copy. Idempotent.</summary>
	public static Task EnsureAsync(EngineContext engine)
	{
		Directory.CreateDirectory(engine.ChannelsDir);
		Directory.CreateDirectory(engine.LogsDir);

		// The stamp lives in the machine folder, not among the channels, so deleting the sample
		// channel does not bring it back.
		var stamp = Path.Combine(engine.MachineDir, EngineLayout.SampleStamp);
		if (File.Exists(stamp))
			return Task.CompletedTask; // Already shipped; the user may since have edited or removed it.
		var source = Path.Combine(engine.SamplesRoot, EngineLayout.ChannelFolder);
		if (Directory.Exists(source))
		{
			var target = Path.Combine(engine.ChannelsDir, EngineLayout.SampleChannel);
			// An existing folder of that name is left alone, so a channel the user already keeps
			// there is never overwritten.
			if (!Directory.Exists(target))
				CopyTree(source, target);
		}
		// The stamp is written even when no sample source exists, so the check runs once per
		// machine either way.
		Directory.CreateDirectory(engine.MachineDir);
		File.WriteAllText(stamp, DateTime.UtcNow.ToString(EngineSchema.Stamp));
		return ActivateSampleAsync(engine);
	}

	static async Task ActivateSampleAsync(EngineContext engine)
	{
		// Nothing is activated or rendered if the copied sample cannot be loaded.
		if (ChannelStore.TryLoad(Path.Combine(engine.ChannelsDir, EngineLayout.SampleChannel)) is { } sample)
		{
			ActiveChannel.Set(engine, sample);
			var runtime = ChannelRuntime.Ensure(engine, sample);
			var startInfo = NodeTool.CreateToolStartInfo(runtime, EngineLayout.RenderScript, Path.Combine(EngineLayout.SamplesFolder, EngineLayout.PlanFolder, EngineLayout.PlanFile), Path.Combine(EngineLayout.SamplesFolder, EngineLayout.OutputFolder, EngineLayout.SampleName, EngineLayout.OutputFile));
			// The sample render is given the sample's own key through the environment, not the
			// user's.
			startInfo.Environment[EngineLayout.KeyEnv] = EngineLayout.SampleKey;
			await NodeTool.RunAsync(startInfo, null, CancellationToken.None);
			// The speak step runs only after the render finishes, in that order.
			await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(runtime, EngineLayout.SpeakScript, EngineLayout.SampleName), null, CancellationToken.None);
		}
	}

	/// <summary>
	/// Recursive copy; files already at the target are overwritten.
	/// </summary>
	public static void CopyTree(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (var file in Directory.EnumerateFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)), overwrite: true);
		foreach (var folder in Directory.EnumerateDirectories(from))
			CopyTree(folder, Path.Combine(to, Path.GetFileName(folder)));
	}
}
