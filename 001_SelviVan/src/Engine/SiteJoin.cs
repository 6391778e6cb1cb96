using SelviVan.Plan;
using SelviVan.Processes;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace SelviVan.Engine;

/// <summary>
/// Builds the render site once and then gets out of the way.
/// <para>
/// The engine pack is unsealed into a temporary build folder, a Node script builds the site there, and the result is zipped into one sealed file.
/// </para>
/// <para>Stamped against the build key and Remotion's own version, so it is rebuilt the moment either moves.</para>
/// </summary>
public sealed class SiteJoin(EngineContext engine)
{
	public const string PackFile = "scenes.enc";
	const string BuildFolderPrefix = "ixtavel-ghep-";

	public string SiteFile => Path.Combine(engine.RuntimeDir, EngineLayout.Site);
	string StampFile => Path.Combine(engine.RuntimeDir, EngineLayout.SiteStamp);

	/// <summary>Remotion's version, read from its own package metadata.</summary>
	public string RemotionVersion() => PackageVersion(engine.NodeModules, EngineSchema.Remotion);

	public static string? PackageVersion(string nodeModules, string package)
	{
		var file = Path.Combine(nodeModules, package.Replace('/', '\\'), EngineLayout.PackageJson);
		return File.Exists(file) ? PlanDoc.Str(PlanJson.ParseObject(File.ReadAllText(file)), EngineSchema.Version) : null;
	}

	public bool IsFresh()
	{
		if (!File.Exists(SiteFile) || !File.Exists(StampFile))
			return false;
		try
		{
			var stamp = PlanJson.ParseObject(File.ReadAllText(StampFile));
			// Fresh only when both the build key and the installed Remotion version match; a
			// missing version never matches a stored one.
			return PlanDoc.Str(stamp, EngineSchema.BuildKey) == engine.BuildKey && PlanDoc.Str(stamp, EngineSchema.Remotion) == RemotionVersion();
		}
		catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException)
		{
			return false;
		}
	}

	/// <summary>Abandoned builds leave the unsealed engine files on disk. Take away any build folder older than an hour, including one from a run killed before its own cleanup would have happened.</summary>
	public static void RemoveStale(string tempDir)
	{
		foreach (var directory in Directory.EnumerateDirectories(tempDir, BuildFolderPrefix + "*"))
		{
			try
			{
				if (DateTime.UtcNow - Directory.GetLastWriteTimeUtc(directory) > TimeSpan.FromHours(1))
					Directory.Delete(directory, recursive: true);
			}
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
			{
				Serilog.Log.Warning(ex, "Could not remove an abandoned build folder");
			}
		}
	}

	public async Task RunAsync(string secret, IProgress<SetupProgress>? progress, CancellationToken ct)
	{
		void ReportOutput(string output)
		{
			// A line such as the bundle phase marker followed by "42%" maps into 0.05–0.95 of the
			// install: 0.05 + 0.42 × 0.9 = 0.428.
			if (output.StartsWith(EngineLayout.BundlePhase, StringComparison.Ordinal) && output.EndsWith('%') && int.TryParse(output[5..^1], out var percent))
				progress?.Report(new(SetupWork.Install, 0.05 + percent / 100.0 * 0.9, SetupWork.Bundling));
		}

		// Read before building so the stamp records the version the site was built against; a
		// missing version stops the build before anything is unsealed.
		var version = RemotionVersion() ?? throw new InvalidOperationException("Remotion's version could not be read from its package metadata.");
		var key = EnginePack.DeriveKey(secret, engine.BuildKey);
		// Cleared before a new folder is made, so abandoned unsealed engine files do not pile up
		// across runs.
		RemoveStale(Path.GetTempPath());
		// Six random bytes give a twelve-character lowercase hex suffix, so concurrent builds get
		// separate folders that still match the stale-folder pattern.
		string? build = Path.Combine(Path.GetTempPath(), BuildFolderPrefix + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant());
		Directory.CreateDirectory(build);
		try
		{
			progress?.Report(new(SetupWork.Install, 0.02, SetupWork.Preparing));
			var engineSource = engine.EngineDir ?? throw new InvalidOperationException("The engine source is not present in this build.");
			foreach (var (file, contents) in EnginePack.Load(Path.Combine(engineSource, EngineLayout.EnginePackFile), key))
			{
				// Pack paths use forward slashes and are turned into the platform separator here.
				var destination = Path.GetFullPath(Path.Combine(build, file.Replace('/', '\\')));
				Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
				await File.WriteAllBytesAsync(destination, contents, ct);
			}

			await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(build, EngineLayout.SiteBuildScript, build), ReportOutput, ct);
			progress?.Report(new(SetupWork.Install, 0.96, SetupWork.Packing));

			using var memory = new MemoryStream();
			using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, leaveOpen: true))
			{
				var root = Path.Combine(build, EngineLayout.SiteFolder);
				foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
					archive.CreateEntryFromFile(file, Path.GetRelativePath(root, file).Replace('\\', '/'), CompressionLevel.Fastest);
			}
			// Written to a side file and then moved over the site, so a failed write never leaves
			// a half-written site in place.
			var sideFile = SiteFile + ".new";
			await File.WriteAllBytesAsync(sideFile, EnginePack.Seal(memory.ToArray(), key), ct);
			File.Move(sideFile, SiteFile, overwrite: true);

			// The stamp is written only after the site is in place; IsFresh needs both, so a crash
			// between them forces a rebuild.
			var stamp = new JsonObject { [EngineSchema.BuildKey] = engine.BuildKey, [EngineSchema.Remotion] = version, [EngineSchema.FetchedAt] = DateTime.UtcNow.ToString(EngineSchema.Stamp) };
			await File.WriteAllTextAsync(StampFile, stamp.ToJsonString(), ct);
			progress?.Report(new(SetupWork.Install, 1, SetupWork.Done));
		}
		finally
		{
			// Cleanup failure is only logged, so it never hides the outcome of the build itself.
			try
			{
				Directory.Delete(build, recursive: true);
			}
			catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
			{
				Serilog.Log.Warning(ex, "Could not remove the build folder");
			}
		}
	}

	/// <summary>
	/// The secret is used only when a rebuild is needed.
	/// </summary>
	public Task EnsureAsync(string secret, IProgress<SetupProgress>? progress, CancellationToken ct) => IsFresh() ? Task.CompletedTask : RunAsync(secret, progress, ct);
}
