namespace SelviVan.Engine;

/// <summary>
/// File and folder names of the engine install: the shipped sample channel and the render site.
/// </summary>
public static class EngineLayout
{
    // Sample channel (SampleChannel).
    /// <summary>Stamp in the machine folder: the sample was shipped once.</summary>
    public const string SampleStamp = "sample.stamp";
    /// <summary>The sample channel's folder under the engine's samples.</summary>
    public const string ChannelFolder = "channel";
    /// <summary>The sample's folder among the user's channels.</summary>
    public const string SampleChannel = Engine.SampleChannel.Name;
    public const string RenderScript = "scripts/render-sample.ts";
    public const string SpeakScript = "scripts/speak-sample.ts";
    public const string SamplesFolder = "samples";
    public const string PlanFolder = "plan";
    public const string PlanFile = "plan.json";
    public const string OutputFolder = "out";
    public const string OutputFile = "video.mp4";
    public const string SampleName = "sample";
    /// <summary>The environment variable that carries the render key, and the sample's key.</summary>
    public const string KeyEnv = "SELVIVAN_RENDER_KEY";
    public const string SampleKey = "sample";

    // Render site (SiteJoin).
    public const string Site = "site.pack";
    public const string SiteStamp = "site.json";
    public const string PackageJson = "package.json";
    /// <summary>Five characters: the build prints this, then the percentage, e.g. "Build 42%".</summary>
    public const string BundlePhase = "Build";
    public const string EnginePackFile = SiteJoin.PackFile;
    public const string SiteBuildScript = "build-site";
    public const string SiteFolder = "dist";
}
