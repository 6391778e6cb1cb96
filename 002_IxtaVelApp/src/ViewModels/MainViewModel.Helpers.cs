using System.IO;
using SelviVan.Inbox;
using SelviVan.Ops;
using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

// Methods the other parts and the views call but did not declare.
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>Applies one batch of edits from the views (see <see cref="ApplyOpsAsync"/>).</summary>
    public Task DoAsync(IReadOnlyList<Op> ops, string label, string? origin) => ApplyOpsAsync(ops, label, origin);

    /// <summary>Waits until the player has loaded the episode; at once when it already has.</summary>
    public Task WaitPlayerAsync()
    {
        if (PlayerLoaded) return Task.CompletedTask;
        playerLoadSource ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        return playerLoadSource.Task;
    }

    /// <summary>
    /// Seeks the player and waits for its mark of the frame it then shows. A player that sends no
    /// mark holds the caller up for at most five seconds.
    /// </summary>
    public async Task SeekAndWaitAsync(int frame)
    {
        var marked = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        markedFrameSource = marked;
        Seek(frame);
        await Task.WhenAny(marked.Task, Task.Delay(TimeSpan.FromSeconds(5)));
    }

    /// <summary>
    /// The background work of an opened episode: scene posters are taken from the episode's source
    /// video when it has one, and the stills render is queued for the scenes still without one.
    /// </summary>
    private async Task RunWorkAsync()
    {
        if (Store is not { } store || renderWork is null) return;
        try
        {
            if (store.Source?.BaseVideo is { Length: > 0 } video && File.Exists(video))
                await renderWork.StillsOf(store).SeedThumbsAsync(store, video, AppClosing);
            // Another episode may have been opened meanwhile.
            if (!ReferenceEquals(Store, store)) return;
            ApplyThumbnails();
            EnqueueSceneRender();
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or InvalidDataException or OperationCanceledException)
        {
            Serilog.Log.Warning(ex, "scene posters not taken from the source video");
        }
    }

    /// <summary>Writes the composer's text on the note's inbox message as the answer.</summary>
    private async Task ReplyAsync(NoteItem note)
    {
        if (Store is not { } store) return;
        var reply = ComposerText.Trim();
        try
        {
            await Task.Run(() => Inbox.Ack(store, note.Id, reply, false));
            ComposerText = "";
            RefreshInbox();
        }
        catch (Exception ex) when (ex is IOException or KeyNotFoundException or TimeoutException)
        {
            Say(Strings.Cantsave + ex.Message, true);
        }
    }

    /// <summary>Marks the note's inbox message done, keeping the answer it has.</summary>
    private async Task CloseInboxAsync(NoteItem note)
    {
        if (Store is not { } store) return;
        try
        {
            await Task.Run(() => Inbox.Ack(store, note.Id,
                Inbox.Read(store.Paths).FirstOrDefault(i => i.Id == note.Id)?.Reply ?? "", true));
            RefreshInbox();
            UpdateNextStep();
        }
        catch (Exception ex) when (ex is IOException or KeyNotFoundException or TimeoutException)
        {
            Say(Strings.Cantsave + ex.Message, true);
        }
    }

    /// <summary>
    /// Shows a proposal: one with ops opens the panel on the proposals tab, where it is listed; one
    /// that only explains is said, with its reasons.
    /// </summary>
    private void ShowProposal(Aiven.Proposal proposal)
    {
        if (proposal.Ops.Count > 0)
        {
            RefreshProposals();
            PanelOpen = true;
            PanelTab = PanelTabs.Proposals;
            return;
        }
        var lines = new List<string> { proposal.Title };
        if (proposal.Note.Length > 0) lines.Add(proposal.Note);
        lines.AddRange(proposal.Why);
        Say(string.Join(Strings.ListSeparator, lines), true);
    }

    /// <summary>Leaves a proposal's projection and keeps the player on the scene, at the frame shown when it is inside it.</summary>
    private void JumpScene(SceneItem scene)
    {
        StopCompare();
        Seek(Math.Clamp(CurrentFrame, scene.FromFrame, Math.Max(scene.FromFrame, scene.ToFrame - 1)));
    }
}
