using IxtaVel.App.Resources;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// A recorded voice clip ready to show in a list - its label, whether a step uses it, and its
/// playback state. A clip still in use cannot be deleted.
/// </summary>
public sealed partial class VoiceRow : ObservableObject
{
    /// <summary>
    /// InUse is fixed when the row is built, so the list must be rebuilt for a change in use to
    /// show.
    /// </summary>
    public VoiceRow(VoiceEntry entry, bool inUse)
    {
        Entry = entry;
        Label = entry.Label;
        InUse = inUse;
    }

    public VoiceEntry Entry { get; }

    /// <summary>The entry's label.</summary>
    public string Label { get; }
    public bool InUse { get; }

    /// <summary>Playback state for the row's play button.</summary>
    [ObservableProperty] private bool playing;

    /// <summary>A clip still in use, or one of the protected kind, cannot be deleted.</summary>
    public bool CanDelete => !InUse && Entry.Kind != AppText.jI();
}
