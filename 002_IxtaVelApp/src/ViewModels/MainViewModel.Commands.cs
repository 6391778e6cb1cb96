/*
 * Command handlers and helpers for the main view model that send plan edits, proposal acceptance,
 * validation, render cancellation and update checks to the store or services. Store work copies
 * Store into a local, runs on a background task via Task.Run, then reloads scenes or detail and
 * reports status through Say, whose second argument flags an error. Only the listed exception
 * types are caught and turned into status text; any other exception propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelviVan.Inbox;
using SelviVan.Render;
using IxtaVel.App.Services;
using SelviVan.Hub;
using SelviVan.Check;
using SelviVan.Engine;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;
using Wpf.Ui.Controls;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel
{
    [RelayCommand]
    private async Task AcceptProposalAsync(ProposalItem proposal)
    {
        if (proposal == null || Store == null)
            return;
        var chosen = proposal.Ops
            .Where(o => o.Chosen)
            .Select(o => o.Index)
            .ToList();
        // With no op chosen, an error status is shown and nothing is sent to the store.
        if (chosen.Count == 0)
        {
            Say(StringTable.Mp(), true);
            return;
        }
        StopCompare();
        var store = Store;
        Say(StringTable.MQ(), false);
        try
        {
            // A null index list is passed when every op is chosen. For example, 3 of 3 chosen
            // sends null, while 2 of 3 sends those two indices. The local store copy keeps the
            // background call on the store that was current when the command started.
            var result = await Task.Run(() => Proposals.Accept(store, proposal.Id, chosen.Count == proposal.Ops.Count ? null : chosen));
            ReloadScenes();
            Say(StringTable.Mq() + result.Text, false);
        }
        catch (Exception ex) when (ex is OpBatchException or PlanCheckException or InvalidOperationException
                                       or KeyNotFoundException or IOException or TimeoutException)
        {
            // Scenes are reloaded on failure as well as success, so the list always matches what
            // the store now holds.
            ReloadScenes();
            Say(StringTable.gx() + FriendlyErrors.Explain(ex), true);
        }
    }

    [RelayCommand]
    private async Task CancelRenderAsync()
    {
        var job = renderQueue?.Running;
        if (job == null)
            return;
        var box = new MessageBox
        {
            Title = StringTable.MR(),
            Content = StringTable.Mr(),
            PrimaryButtonText = StringTable.MS(),
            CloseButtonText = StringTable.Ms(),
        };
        // The job is cancelled only on the primary button; any other way of closing the dialog
        // leaves it running.
        if (await box.ShowDialogAsync(true) != MessageBoxResult.Primary)
            return;
        // A paused job is first toggled back through ToggleJobPause, and only then cancelled.
        if (job.Paused)
            ToggleJobPause(job);
        renderQueue.CancelJob(job.Id);
    }

    [RelayCommand]
    private async Task RecheckClaudeAsync()
    {
        await RefreshClaudeAsync();
    }

    [RelayCommand]
    private async Task ValidateAsync()
    {
        if (Store == null)
            return;
        var store = Store;
        Say(StringTable.MT(), false);
        var result = await Task.Run(() => store.Validate());
        // A scene is flagged when any error text contains its Id as a case-sensitive substring,
        // and cleared otherwise.
        foreach (var scene in Scenes)
            scene.HasError = result.Errors.Any(e => e.Contains(scene.Id, StringComparison.Ordinal));
        // On failure, the status shows the error count and at most the first three errors, joined
        // by the separator string.
        Say(result.Ok
                ? StringTable.MV()
                : $"{StringTable.Mt()}{result.Errors.Count}{StringTable.MU()}{string.Join(StringTable.Mu(), result.Errors.Take(3))}",
            !result.Ok);
    }

    private async Task CheckUpdateAsync()
    {
        UpdateText = StringTable.lO();
        HasUpdate = false;
        try
        {
            var json = await LicenseSession.Current.Client.VersionJsonAsync(CancellationToken.None);
            // When the client returns no JSON, this is treated as no update, and the current
            // version is shown.
            if (json == null)
            {
                UpdateText = StringTable.Mv() + EngineContext.Current.Version + StringTable.HN();
                return;
            }
            updateInfo = Updater.Parse(json, HubConfig.ReleasePublicKeyPem);
            var current = EngineContext.Current.Version;
            // An update is offered only if parsing yields info and its version is newer than the
            // running one.
            HasUpdate = updateInfo != null && Updater.IsNewer(updateInfo.Version, current);
            UpdateText = HasUpdate
                ? $"{StringTable.MW()}{updateInfo.Version}{StringTable.HC()}{updateInfo.Date}{StringTable.Mw()}{updateInfo.Notes}"
                : StringTable.Mv() + current + StringTable.HN();
        }
        catch (Exception ex) when (ex is HubException or InvalidDataException or JsonException)
        {
            UpdateText = FriendlyErrors.Explain(ex);
        }
    }

    private async Task<(int Changed, int Total)> ReloadCountsAsync()
    {
        // The counts are read only after the render refresh has finished, so they reflect that
        // refresh.
        await RefreshRendersAsync();
        return (ChangedCount, TotalCount);
    }

    private async Task<bool> ApplyOpsAsync(IReadOnlyList<Op> ops, string label, string? origin)
    {
        if (Store == null)
            return false;
        var store = Store;
        // The revision of the current plan, or null when there is none, is passed so Apply can
        // reject a stale batch with StaleRevException.
        long? expected = currentPlan?.Rev;
        try
        {
            Busy = true;
            var result = await Task.Run(() => store.Apply(ops, label, expected, origin));
            ReloadScenes();
            // Capitalizes the first character of the store's result text for display.
            Say(char.ToUpper(result.Text[0]) + result.Text.Substring(1), false);
            return true;
        }
        catch (StaleRevException ex)
        {
            ReloadScenes();
            // Shows only the last line of the diff between the expected and actual plan.
            Say(StringTable.MX() + ex.Diff.Lines.LastOrDefault() + StringTable.Mx(), true);
        }
        catch (OpBatchException ex)
        {
            RefreshDetail();
            Say(ex.Reason, true);
        }
        catch (PlanCheckException ex)
        {
            // A failure caused by a single op with this particular name is kept as SideConflict
            // and given its own message. Any other check failure reports its first two errors.
            if (ops != null && ops.Count == 1)
            {
                var op = ops[0];
                if (op != null && op.Name == StringTable.IR()
                    && ex.Errors.Any(e => e.Contains(StringTable.IR(), StringComparison.Ordinal)))
                {
                    SideConflict = op;
                    RefreshDetail();
                    Say(StringTable.MY(), true);
                    return false;
                }
            }
            RefreshDetail();
            Say(StringTable.My() + string.Join(StringTable.Mu(), ex.Errors.Take(2)), true);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or TimeoutException)
        {
            RefreshDetail();
            Say(StringTable.MZ() + FriendlyErrors.Explain(ex), true);
        }
        finally
        {
            // Busy is cleared on every path, including the early return and exceptions that are
            // not caught.
            Busy = false;
        }
        return false;
    }
}
