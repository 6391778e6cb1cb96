/*
 * Holds the app's per-machine preferences, stored as JSON in the engine's machine directory. Load
 * returns fresh defaults when the file is missing or cannot be parsed or read. Save writes the
 * file atomically unless ReadOnly is set. A null layout value stands for the default layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using SelviVan.Plan;
using SelviVan.Store;

namespace IxtaVel.App.Services;

public sealed class AppSettings
{
    public string FfmpegPath { get; set; }
    public string LastEpisode { get; set; }

    public bool Muted { get; set; }
    public bool HalfQuality { get; set; }
    public bool OpenFolderAfterRender { get; set; } = true;
    public SavedWindow Window { get; set; }

    public bool? PanelOpen { get; set; }
    public double? PanelWidth { get; set; }
    public bool? StripCompact { get; set; }
    public double? StripHeight { get; set; }

    public Dictionary<string, string> NhacTat { get; set; } = new();

    /// <summary>
    /// Not serialized, so a loaded file never sets this flag; it only stops Save.
    /// </summary>
    [JsonIgnore]
    public bool ReadOnly { get; set; }

    public static string Dir => SelviVan.Engine.EngineContext.Current.MachineDir;
    private static string SettingsFile => Path.Combine(Dir, "app-settings.json");

    public static AppSettings Load()
    {
        try
        {
            return File.Exists(SettingsFile)
                ? PlanJson.Deserialize<AppSettings>(File.ReadAllText(SettingsFile))
                : new AppSettings();
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or IOException or InvalidDataException)
        {
            // Only JSON, I/O and invalid-data failures fall back here; any other exception
            // propagates.
            return new AppSettings();
        }
    }

    public void UseDefaultLayout()
    {
        PanelOpen = null;
        PanelWidth = null;
        StripCompact = null;
        StripHeight = null;
    }

    public void Save()
    {
        if (ReadOnly) return;
        // The machine directory may not exist yet on the first save.
        Directory.CreateDirectory(Dir);
        SafeFile.WriteAtomic(SettingsFile, PlanJson.Serialize(this, true));
    }
}
