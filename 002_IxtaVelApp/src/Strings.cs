namespace IxtaVel.App;

// Hidden-text accessors of the app's own messages. The table's bytes are not in the repository:
// each property returns only its own slot of CachedStrings, and each format method formats its own slot.
internal static class Strings
{
    internal static string[] CachedStrings = [];

    public static string AcceptedProposal => CachedStrings[0];

    public static string AgentCouldNotOpen => CachedStrings[1];

    public static string AgentDeskSeed => CachedStrings[2];

    public static string AgentDeskTitle => CachedStrings[3];

    public static string AllNeedRender => CachedStrings[4];

    public static string AlreadyRunning => CachedStrings[5];

    public static string Answered => CachedStrings[6];

    public static string ArchiveForClaude => CachedStrings[7];

    public static string AtScene(params object?[] args) => string.Format(CachedStrings[8], args);

    public static string CannotReadAgentState => CachedStrings[9];

    public static string CantOverlay => CachedStrings[10];

    public static string CantSaveOp => CachedStrings[11];

    public static string Cantsave => CachedStrings[12];

    public static string CheckProposal => CachedStrings[13];

    public static string ClaudeArgSeparator => CachedStrings[14];

    public static string ClaudeCloseKeep => CachedStrings[15];

    public static string ClaudeCloseText => CachedStrings[16];

    public static string ClaudeCloseTitle => CachedStrings[17];

    public static string ClaudeCloseYes => CachedStrings[18];

    public static string ClaudeCommandPrefix => CachedStrings[19];

    public static string ClaudeDoneMessage => CachedStrings[20];

    public static string ClaudeDoneSuffix => CachedStrings[21];

    public static string ClaudeFailedSuffix => CachedStrings[22];

    public static string ClaudeLifecycleTail => CachedStrings[23];

    public static string ClaudeNotSignedInBanner => CachedStrings[24];

    public static string ClaudePrompt => CachedStrings[25];

    public static string ClaudeRunningSuffix => CachedStrings[26];

    public static string ClaudeStateReady => CachedStrings[27];

    public static string ClaudeStoppedSuffix => CachedStrings[28];

    public static string ClaudeTimedOutSuffix => CachedStrings[29];

    public static string ClaudeWarningSuffix => CachedStrings[30];

    public static string CommittedDecision => CachedStrings[31];

    public static string EntryName => CachedStrings[32];

    public static string EpisodeFolderInClaude => CachedStrings[33];

    public static string Error => CachedStrings[34];

    public static string FfmpegLoading => CachedStrings[35];

    public static string FileRendered => CachedStrings[36];

    public static string InboxDone => CachedStrings[37];

    public static string InboxHandled => CachedStrings[38];

    public static string ListSeparator => CachedStrings[39];

    public static string MarkingPoint => CachedStrings[40];

    public static string MarkingRegion => CachedStrings[41];

    public static string MessageDerivedAllSteps => CachedStrings[42];

    public static string MessageImagesEmpty => CachedStrings[43];

    public static string MessageLog => CachedStrings[44];

    public static string MessageReason => CachedStrings[45];

    public static string MessageStepTitleDienCommand => CachedStrings[46];

    public static string MessageStepTitleEnglishCommand => CachedStrings[47];

    public static string MessageStepTitleMergeCommand => CachedStrings[48];

    public static string MessageStepTitleVoicePromptsCommand => CachedStrings[49];

    public static string MessageStepTitleWriteCommand => CachedStrings[50];

    public static string MessageStopped => CachedStrings[51];

    public static string MessageVoiceDone => CachedStrings[52];

    public static string MessageVoiceMeasuredSeparator => CachedStrings[53];

    public static string MessageVoiceMeasuringSuffix => CachedStrings[54];

    public static string MessageVoicePickTitle => CachedStrings[55];

    public static string MessageVoicePrefix => CachedStrings[56];

    public static string MinutesSuffix => CachedStrings[57];

    public static string NoteWholeMovie => CachedStrings[58];

    public static string Open => CachedStrings[59];

    public static string OpenNotesWaiting(params object?[] args) => string.Format(CachedStrings[60], args);

    public static string OpenRenderArea => CachedStrings[61];

    public static string OverlaidProposal => CachedStrings[62];

    public static string Pause => CachedStrings[63];

    public static string PauseLogResumed => CachedStrings[64];

    public static string PauseLogSuspended => CachedStrings[65];

    public static string PausedTitle => CachedStrings[66];

    public static string PlanSource => CachedStrings[67];

    public static string PointMovedForProposal => CachedStrings[68];

    public static string ProposalBaseRev => CachedStrings[69];

    public static string ProposalOpsSuffix => CachedStrings[70];

    public static string ProposalReleased => CachedStrings[71];

    public static string ProposalScenesPrefix => CachedStrings[72];

    public static string ProposalWaiting(params object?[] args) => string.Format(CachedStrings[73], args);

    public static string QcFailedPrefix => CachedStrings[74];

    public static string QcFailedSuffix => CachedStrings[75];

    public static string QcPassed => CachedStrings[76];

    public static string QueueIdle => CachedStrings[77];

    public static string QueueRunning => CachedStrings[78];

    public static string QueuedSuffix => CachedStrings[79];

    public static string Registered => CachedStrings[80];

    public static string Rejected => CachedStrings[81];

    public static string RemainingFormat => CachedStrings[82];

    public static string RemainingSeparator => CachedStrings[83];

    public static string RenderAll => CachedStrings[84];

    public static string RenderAllDifferent => CachedStrings[85];

    public static string RenderAllSame => CachedStrings[86];

    public static string RenderAndCheck => CachedStrings[87];

    public static string RenderCanceled => CachedStrings[88];

    public static string RenderDelta(params object?[] args) => string.Format(CachedStrings[89], args);

    public static string RenderDeltaButton(params object?[] args) => string.Format(CachedStrings[90], args);

    public static string RenderDone => CachedStrings[91];

    public static string RenderDoneTail => CachedStrings[92];

    public static string RenderExportLog => CachedStrings[93];

    public static string RenderFailed => CachedStrings[94];

    public static string RenderNotReady => CachedStrings[95];

    public static string RenderPauseLog => CachedStrings[96];

    public static string RenderQcFailed => CachedStrings[97];

    public static string RenderSomeChanged(params object?[] args) => string.Format(CachedStrings[98], args);

    public static string ResultElapsed => CachedStrings[99];

    public static string ResultRendered => CachedStrings[100];

    public static string ResultReused => CachedStrings[101];

    public static string Resume => CachedStrings[102];

    public static string RowEnglishCommand => CachedStrings[103];

    public static string RowVoicePromptsCommand => CachedStrings[104];

    public static string RowWriteCommand => CachedStrings[105];

    public static string RowWriteLongCommand => CachedStrings[106];

    public static string RowWriteShortCommand => CachedStrings[107];

    public static string SampleMascot => CachedStrings[108];

    public static string SavedToClaude => CachedStrings[109];

    public static string Screenshots => CachedStrings[110];

    public static string ScriptFilter => CachedStrings[111];

    public static string SecondsSuffix => CachedStrings[112];

    public static string StepChanged => CachedStrings[113];

    public static string StepFull => CachedStrings[114];

    public static string StepThumbs => CachedStrings[115];

    public static string StepsClaudeFirst => CachedStrings[116];

    public static string StepsNextAllDone => CachedStrings[117];

    public static string StepsNextNoEpisode => CachedStrings[118];

    public static string StepsNextPrefix => CachedStrings[119];

    public static string StepsNextSeparator => CachedStrings[120];

    public static string StepsNoChannel => CachedStrings[121];

    public static string StepsPickScriptTitle => CachedStrings[122];

    public static string StepsScriptReadFailed => CachedStrings[123];

    public static string StepsScriptSaved => CachedStrings[124];

    public static string StepsSlugEmpty => CachedStrings[125];

    public static string StepsTemplateFolder => CachedStrings[126];

    public static string StepsTopicEmpty => CachedStrings[127];

    public static string StepsWorking => CachedStrings[128];

    public static string StepsWrittenScriptUsed => CachedStrings[129];

    public static string Title => CachedStrings[130];

    public static string UrlClaudeInstall => CachedStrings[131];

    public static string VideoAudioFilter => CachedStrings[132];
}
