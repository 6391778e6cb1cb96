/*
 * Defines the table of plan-editing operations and the code that carries each one out on a JSON
 * scene plan. Restore and each entry of Definitions pair a list of ParamSpec values with an Apply
 * method that takes an OpCall, edits the scenes of call.Document in place through System.Text.Json
 * nodes, and returns a one-line summary string. Arguments are read through OpCall (ReqStr, ReqInt,
 * Str, Num, Obj, Bool, Has) and looked up against the catalogues in call.Ctx.Choices. Each step is
 * guarded with call.Check before or between changes. Shared helpers find the targeted caption row,
 * cast row or media object, create and prune arrays, and rerun caption layout and word timing.
 * Some operations also adjust the scene before or after the target so that carried-over cast
 * members, exits and side cuts still line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using SelviVan.Check;
using SelviVan.Plan;
using Resources;

namespace SelviVan.Ops;

/// <summary>
/// Holds no mutable state of its own: the fields are read-only choice arrays and definitions, and
/// every change an operation makes lands in call.Document or in call.Args.
/// </summary>
public static class PlanOps {
    /// <summary>
    /// Four anchor values offered for the caption anchor argument; AnchorVi maps exactly these four
    /// to their display text and passes anything else through unchanged.
    /// </summary>
    static readonly string[] AnchorChoices = {
        StringTable.CachedText997(), StringTable.CachedText998(),
        StringTable.CachedText999(), StringTable.CachedText1000() };
    /// <summary>
    /// Five move kinds for OpAddMove; only the second and third entries make OpAddMove compute an
    /// extra horizontal offset through MoveDx. The first entry is also a mode in CastFlagModes.
    /// </summary>
    static readonly string[] MoveKinds = {
        StringTable.CachedText1041(), StringTable.CachedText1042(), StringTable.CachedText1043(),
        StringTable.CachedText1044(), StringTable.CachedText1045() };
    /// <summary>
    /// Eight act kinds accepted by OpAddAct and stored as the act's kind on the scene rig.
    /// </summary>
    static readonly string[] ActKinds = {
        StringTable.CachedText1046(), StringTable.CachedText1047(), StringTable.CachedText1048(),
        StringTable.CachedText1049(), StringTable.CachedText1050(), StringTable.CachedText1051(),
        StringTable.CachedText1052(), StringTable.CachedText1053() };
    /// <summary>
    /// Enter modes for OpSetCastEnter: the first two get a side, the fourth means carried over from
    /// the previous scene and is checked against it, and the third has no side.
    /// </summary>
    static readonly string[] EnterModes = {
        StringTable.CachedText1005(), StringTable.CachedText1006(),
        StringTable.CachedText1007(), StringTable.CachedText1008() };
    /// <summary>
    /// Exit kinds for OpSetCastExit; the last one is shared with EnterModes and removes the exit
    /// object instead of writing one.
    /// </summary>
    static readonly string[] ExitModes = {
        StringTable.CachedText1010(), StringTable.CachedText1011(), StringTable.CachedText1008() };
    static readonly string[] Sides = { StringTable.CachedText986(), StringTable.CachedText167() };
    /// <summary>
    /// Fit values for image media; OpAddRealPhoto always writes the third one.
    /// </summary>
    static readonly string[] FitModes = {
        StringTable.CachedText1054(), StringTable.CachedText1055(), StringTable.CachedText1056() };
    /// <summary>
    /// Panel kinds that OpSetPanelKind offers as targets. ConvertPanel can read one more source
    /// kind that is not listed here, and converting to the third entry is always rejected.
    /// </summary>
    static readonly string[] PanelKinds = {
        StringTable.CachedText1018(), StringTable.CachedText1019(), StringTable.CachedText1021() };
    /// <summary>
    /// Variants accepted by OpSetNews; the first entry is also what its summary shows when the
    /// media has no variant stored.
    /// </summary>
    static readonly string[] NewsVariants = {
        StringTable.CachedText1057(), StringTable.CachedText1058(), StringTable.CachedText1059(),
        StringTable.CachedText1060(), StringTable.CachedText1061(), StringTable.CachedText1019() };
    /// <summary>
    /// Scene kinds for OpSetSceneKind. The fifth one strips the scene's media, box and rig state;
    /// OpAddGfx and OpAddRealPhoto set other entries of this list directly.
    /// </summary>
    static readonly string[] SceneKinds = {
        StringTable.CachedText1062(), StringTable.CachedText1063(), StringTable.CachedText1064(),
        StringTable.CachedText1065(), StringTable.CachedText1066(), StringTable.CachedText1067() };
    /// <summary>
    /// Targets an effect may name; the first value is the same key the scenes use for their mascot
    /// rig.
    /// </summary>
    static readonly string[] FxTargets = { StringTable.CachedText766(), StringTable.CachedText787() };
    /// <summary>
    /// Modes for OpSetCastFlags: the second marks entering only, the third leaving only, the fourth
    /// both, and the first neither.
    /// </summary>
    static readonly string[] CastFlagModes = {
        StringTable.CachedText1068(), StringTable.CachedText1041(),
        StringTable.CachedText1069(), StringTable.CachedText1070() };

    // share of caption words that must land on a spoken syllable before word timing is kept
    const double MinMatchRatio = 0.8;
    // spacing given to a caption word that found no syllable
    const double FallbackStep = 0.08;

    /// <summary>
    /// Required scene argument shared by almost every operation; call.Scene resolves it to the
    /// scene object.
    /// </summary>
    static ParamSpec SceneArg => new ParamSpec(StringTable.CachedText323(), ParamType.String, true,
        StringTable.CachedText955(), null, null, null, null);

    /// <summary>
    /// Required caption row index read by TagRow. Its name is the same key Relayout reads the row's
    /// layout object from.
    /// </summary>
    static ParamSpec TagArg => new ParamSpec(StringTable.CachedText956(), ParamType.Int, true,
        StringTable.CachedText957(), 0d, null, null, null);

    /// <summary>
    /// Cue argument passed to call.CueIn; OpCall.AtOf turns the resolved cue into a time inside the
    /// scene.
    /// </summary>
    static ParamSpec CueArg => new ParamSpec(StringTable.CachedText958(), ParamType.Int, true,
        StringTable.CachedText959(), 1d, null, null, null);

    /// <summary>
    /// Required cast member id. CastRow matches it against the id field of the scene's cast array,
    /// whose key has the same name.
    /// </summary>
    static ParamSpec CastArg => new ParamSpec(StringTable.CachedText960(), ParamType.String, true,
        StringTable.CachedText961(), null, null, null, null);

    /// <summary>
    /// Builds the shared index argument. The description is the caller's label with a fixed suffix,
    /// so the remove and update operations for acts, moves, sounds and effects all share one
    /// parameter name.
    /// </summary>
    static ParamSpec IndexArg(string what) => new ParamSpec(StringTable.CachedText962(), ParamType.Int, true,
        what + StringTable.CachedText963(), 0d, null, null, null);

    /// <summary>
    /// Kept apart from Definitions and flagged Internal. It takes one array of saved scene entries
    /// and hands it to RestoreScenes, which swaps each listed scene back in.
    /// </summary>
    public static readonly OpDefinition Restore = new OpDefinition {
        Name = StringTable.CachedText923(), Group = StringTable.CachedText1071(),
        Description = StringTable.CachedText1072(), Internal = true,
        Params = [new ParamSpec(StringTable.CachedText850(), ParamType.Array, true,
            StringTable.CachedText1073(), null, null, null, null)],
        Apply = OpRestore };

    /// <summary>
    /// The public operation table. Each entry groups the operation under Group and lists its
    /// parameters in the order they are declared.
    /// </summary>
    public static readonly IReadOnlyList<OpDefinition> Definitions = [
        new OpDefinition {
            // ParamSpec arguments follow the pattern name, type, required flag and description,
            // then four optional slots. The calls here put 0 or 1 in the fifth for integers, 0.01
            // and 1 in the fifth and sixth for volumes, 120 or 2000 in the seventh for text, and
            // one of the choice arrays above in the eighth.
            Name = StringTable.CachedText1074(), Group = StringTable.CachedText1075(),
            Description = StringTable.CachedText1076(),
            Params = [SceneArg, TagArg,
                new ParamSpec(StringTable.CachedText325(), ParamType.String, true,
                    StringTable.CachedText1077(), null, null, 120, null)],
            Apply = OpSetCaptionText },
        new OpDefinition {
            Name = StringTable.CachedText1078(), Group = StringTable.CachedText1075(),
            Description = StringTable.CachedText1079(),
            Params = [SceneArg, TagArg],
            Apply = OpToggleFlag },
        new OpDefinition {
            Name = StringTable.CachedText1080(), Group = StringTable.CachedText1075(),
            Description = StringTable.CachedText1081(),
            Params = [SceneArg, TagArg, CueArg],
            Apply = OpSetCaptionCue },
        new OpDefinition {
            Name = StringTable.CachedText1082(), Group = StringTable.CachedText1075(),
            Description = StringTable.CachedText1083(),
            Params = [SceneArg, TagArg,
                new ParamSpec(StringTable.CachedText967(), ParamType.String, true,
                    StringTable.CachedText1084(), null, null, null, AnchorChoices)],
            Apply = OpSetCaptionAnchor },
        new OpDefinition {
            Name = StringTable.CachedText1085(), Group = StringTable.CachedText1086(),
            Description = StringTable.CachedText1087(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1088(), ParamType.String, false,
                    StringTable.CachedText1089(), null, null, null, null),
                new ParamSpec(StringTable.CachedText326(), ParamType.String, false,
                    StringTable.CachedText1090(), null, null, null, null)],
            Apply = OpSetBackground },
        new OpDefinition {
            Name = StringTable.CachedText1091(), Group = StringTable.CachedText1086(),
            Description = StringTable.CachedText1092(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText983(), ParamType.String, true,
                    StringTable.CachedText1093(), null, null, null, null)],
            Apply = OpSetBackgroundById },
        new OpDefinition {
            Name = StringTable.CachedText1094(), Group = StringTable.CachedText1095(),
            Description = StringTable.CachedText1096(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText782(), ParamType.String, true,
                    StringTable.CachedText1097(), null, null, null, null)],
            Apply = OpSetMascot },
        new OpDefinition {
            Name = StringTable.CachedText1098(), Group = StringTable.CachedText1095(),
            Description = StringTable.CachedText1099(),
            Params = [SceneArg, CueArg,
                new ParamSpec(StringTable.CachedText975(), ParamType.String, true,
                    StringTable.CachedText1100(), null, null, null, ActKinds)],
            Apply = OpAddAct },
        new OpDefinition {
            Name = StringTable.CachedText1101(), Group = StringTable.CachedText1095(),
            Description = StringTable.CachedText1102(),
            Params = [SceneArg, IndexArg(StringTable.CachedText1100())],
            Apply = OpRemoveAct },
        new OpDefinition {
            Name = StringTable.CachedText1103(), Group = StringTable.CachedText1095(),
            Description = StringTable.CachedText1104(),
            Params = [SceneArg, CueArg,
                new ParamSpec(StringTable.CachedText975(), ParamType.String, true,
                    StringTable.CachedText1105(), null, null, null, MoveKinds)],
            Apply = OpAddMove },
        new OpDefinition {
            Name = StringTable.CachedText1106(), Group = StringTable.CachedText1095(),
            Description = StringTable.CachedText1107(),
            Params = [SceneArg, IndexArg(StringTable.CachedText1108())],
            Apply = OpRemoveMove },
        new OpDefinition {
            Name = StringTable.CachedText1109(), Group = StringTable.CachedText1095(),
            Description = StringTable.CachedText1110(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText166(), ParamType.String, true,
                    StringTable.CachedText1111(), null, null, null, Sides)],
            Apply = OpSetSide },
        new OpDefinition {
            Name = StringTable.CachedText1112(), Group = StringTable.CachedText1113(),
            Description = StringTable.CachedText1114(),
            Params = [SceneArg, CastArg,
                new ParamSpec(StringTable.CachedText1115(), ParamType.String, true,
                    StringTable.CachedText1116(), null, null, null, EnterModes),
                new ParamSpec(StringTable.CachedText1117(), ParamType.String, false,
                    StringTable.CachedText1118(), null, null, null, Sides)],
            Apply = OpSetCastEnter },
        new OpDefinition {
            Name = StringTable.CachedText1119(), Group = StringTable.CachedText1113(),
            Description = StringTable.CachedText1120(),
            Params = [SceneArg, CastArg,
                new ParamSpec(StringTable.CachedText975(), ParamType.String, true,
                    StringTable.CachedText1121(), null, null, null, ExitModes)],
            Apply = OpSetCastExit },
        new OpDefinition {
            Name = StringTable.CachedText1122(), Group = StringTable.CachedText1113(),
            Description = StringTable.CachedText1123(),
            Params = [SceneArg, CastArg,
                new ParamSpec(StringTable.CachedText782(), ParamType.String, true,
                    StringTable.CachedText1124(), null, null, null, null)],
            Apply = OpSetCastImage },
        new OpDefinition {
            Name = StringTable.CachedText1125(), Group = StringTable.CachedText1113(),
            Description = StringTable.CachedText1126(),
            Params = [SceneArg, CastArg],
            Apply = OpDropCast },
        new OpDefinition {
            Name = StringTable.CachedText1127(), Group = StringTable.CachedText1128(),
            Description = StringTable.CachedText1129(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1130(), ParamType.String, true,
                    StringTable.CachedText1131(), null, null, null, FitModes)],
            Apply = OpSetFit },
        new OpDefinition {
            Name = StringTable.CachedText1132(), Group = StringTable.CachedText1128(),
            Description = StringTable.CachedText1133(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText326(), ParamType.String, true,
                    StringTable.CachedText1134(), null, null, null, null)],
            Apply = OpSetImage },
        new OpDefinition {
            Name = StringTable.CachedText1135(), Group = StringTable.CachedText1128(),
            Description = StringTable.CachedText1136(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText975(), ParamType.String, true,
                    StringTable.CachedText1137(), null, null, null, PanelKinds)],
            Apply = OpSetPanelKind },
        new OpDefinition {
            Name = StringTable.CachedText1138(), Group = StringTable.CachedText1139(),
            Description = StringTable.CachedText1140(),
            Params = [SceneArg, CueArg,
                new ParamSpec(StringTable.CachedText454(), ParamType.String, true,
                    StringTable.CachedText1141(), null, null, null, null),
                new ParamSpec(StringTable.CachedText456(), ParamType.Number, false,
                    StringTable.CachedText1142(), 0.01, 1d, null, null)],
            Apply = OpAddSfx },
        new OpDefinition {
            Name = StringTable.CachedText1143(), Group = StringTable.CachedText1139(),
            Description = StringTable.CachedText1144(),
            Params = [SceneArg, IndexArg(StringTable.CachedText1145())],
            Apply = OpRemoveSfx },
        new OpDefinition {
            Name = StringTable.CachedText1146(), Group = StringTable.CachedText1139(),
            Description = StringTable.CachedText1147(),
            Params = [SceneArg, IndexArg(StringTable.CachedText1145()),
                new ParamSpec(StringTable.CachedText456(), ParamType.Number, true,
                    StringTable.CachedText1148(), 0.01, 1d, null, null)],
            Apply = OpSetSfxVolume },
        new OpDefinition {
            Name = StringTable.CachedText1149(), Group = StringTable.CachedText1150(),
            Description = StringTable.CachedText1151(),
            Params = [SceneArg, CastArg, CueArg,
                new ParamSpec(StringTable.CachedText1152(), ParamType.String, true,
                    StringTable.CachedText1153(), null, null, null, null),
                new ParamSpec(StringTable.CachedText962(), ParamType.Int, false,
                    StringTable.CachedText1154(), 0d, null, null, null),
                new ParamSpec(StringTable.CachedText1155(), ParamType.String, false,
                    StringTable.CachedText1156(), null, null, null, null),
                new ParamSpec(StringTable.CachedText1157(), ParamType.String, false,
                    StringTable.CachedText1158(), null, null, null, null),
                new ParamSpec(StringTable.CachedText1159(), ParamType.String, false,
                    StringTable.CachedText1160(), null, null, null, null)],
            Apply = OpAddCastEntry },
        new OpDefinition {
            Name = StringTable.CachedText1161(), Group = StringTable.CachedText1150(),
            Description = StringTable.CachedText1162(),
            Params = [SceneArg, CastArg, IndexArg(StringTable.CachedText1100())],
            Apply = OpRemoveCastEntry },
        new OpDefinition {
            Name = StringTable.CachedText1163(), Group = StringTable.CachedText1150(),
            Description = StringTable.CachedText1164(),
            Params = [SceneArg, CastArg,
                new ParamSpec(StringTable.CachedText1165(), ParamType.String, true,
                    StringTable.CachedText1166(), null, null, null, CastFlagModes),
                new ParamSpec(StringTable.CachedText958(), ParamType.Int, false,
                    StringTable.CachedText1167(), 1d, null, null, null)],
            Apply = OpSetCastFlags },
        new OpDefinition {
            Name = StringTable.CachedText1168(), Group = StringTable.CachedText1169(),
            Description = StringTable.CachedText1170(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1171(), ParamType.String, true,
                    StringTable.CachedText1172(), null, null, null, null),
                new ParamSpec(StringTable.CachedText958(), ParamType.Int, false,
                    StringTable.CachedText1173(), 1d, null, null, null),
                new ParamSpec(StringTable.CachedText1174(), ParamType.Object, false,
                    StringTable.CachedText1175(), null, null, null, null),
                new ParamSpec(StringTable.CachedText1157(), ParamType.String, false,
                    StringTable.CachedText1176(), null, null, null, FxTargets)],
            Apply = OpAddFx },
        new OpDefinition {
            Name = StringTable.CachedText1177(), Group = StringTable.CachedText1169(),
            Description = StringTable.CachedText1178(),
            Params = [SceneArg, IndexArg(StringTable.CachedText1179())],
            Apply = OpRemoveFx },
        new OpDefinition {
            Name = StringTable.CachedText1180(), Group = StringTable.CachedText1169(),
            Description = StringTable.CachedText1181(),
            Params = [SceneArg, IndexArg(StringTable.CachedText1179()),
                new ParamSpec(StringTable.CachedText1174(), ParamType.Object, true,
                    StringTable.CachedText1182(), null, null, null, null)],
            Apply = OpSetFxProps },
        new OpDefinition {
            Name = StringTable.CachedText1183(), Group = StringTable.CachedText1184(),
            Description = StringTable.CachedText1185(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1186(), ParamType.String, false,
                    StringTable.CachedText1187(), null, null, null, null),
                new ParamSpec(StringTable.CachedText983(), ParamType.String, false,
                    StringTable.CachedText1188(), null, null, null, NewsVariants),
                new ParamSpec(StringTable.CachedText1189(), ParamType.Bool, false,
                    StringTable.CachedText1190(), null, null, null, null)],
            Apply = OpSetNews },
        new OpDefinition {
            Name = StringTable.CachedText1191(), Group = StringTable.CachedText1192(),
            Description = StringTable.CachedText1193(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText975(), ParamType.String, true,
                    StringTable.CachedText1194(), null, null, null, SceneKinds)],
            Apply = OpSetSceneKind },
        new OpDefinition {
            Name = StringTable.CachedText1195(), Group = StringTable.CachedText1192(),
            Description = StringTable.CachedText1196(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText975(), ParamType.String, true,
                    StringTable.CachedText1197(), null, null, null, null),
                new ParamSpec(StringTable.CachedText1174(), ParamType.Object, true,
                    StringTable.CachedText1198(), null, null, null, null)],
            Apply = OpAddGfx },
        new OpDefinition {
            Name = StringTable.CachedText1199(), Group = StringTable.CachedText1192(),
            Description = StringTable.CachedText1200(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1174(), ParamType.Object, true,
                    StringTable.CachedText1201(), null, null, null, null)],
            Apply = OpUpdateGfx },
        new OpDefinition {
            Name = StringTable.CachedText1202(), Group = StringTable.CachedText1184(),
            Description = StringTable.CachedText1203(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1204(), ParamType.String, true,
                    StringTable.CachedText1205(), null, null, null, null),
                new ParamSpec(StringTable.CachedText1186(), ParamType.String, true,
                    StringTable.CachedText1187(), null, null, null, null)],
            Apply = OpAddClaim },
        new OpDefinition {
            Name = StringTable.CachedText1206(), Group = StringTable.CachedText1207(),
            Description = StringTable.CachedText1208(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1209(), ParamType.String, true,
                    StringTable.CachedText1210(), null, null, null, null)],
            Apply = OpAddRealPhoto },
        new OpDefinition {
            Name = StringTable.CachedText1211(), Group = StringTable.CachedText1207(),
            Description = StringTable.CachedText1212(),
            Params = [SceneArg,
                new ParamSpec(StringTable.CachedText1025(), ParamType.Bool, true,
                    StringTable.CachedText1213(), null, null, null, null)],
            Apply = OpSetFlip },
        new OpDefinition {
            Name = StringTable.CachedText1214(), Group = StringTable.CachedText1215(),
            Description = StringTable.CachedText1216(),
            Params = [
                new ParamSpec(StringTable.CachedText323(), ParamType.String, false,
                    StringTable.CachedText1217(), null, null, null, null),
                new ParamSpec(StringTable.CachedText324(), ParamType.Int, false,
                    StringTable.CachedText1218(), 0d, null, null, null),
                new ParamSpec(StringTable.CachedText325(), ParamType.String, true,
                    StringTable.CachedText1219(), null, null, 2000, null),
                new ParamSpec(StringTable.CachedText321(), ParamType.Object, false,
                    StringTable.CachedText1220(), null, null, null, null),
                new ParamSpec(StringTable.CachedText326(), ParamType.String, false,
                    StringTable.CachedText1221(), null, null, null, null),
                new ParamSpec(StringTable.CachedText322(), ParamType.String, false,
                    StringTable.CachedText1222(), null, null, null, null)],
            Apply = OpAddNote },
        new OpDefinition {
            Name = StringTable.CachedText331(), Group = StringTable.CachedText1215(),
            Description = StringTable.CachedText1223(),
            Params = [new ParamSpec(StringTable.CachedText332(), ParamType.String, true,
                StringTable.CachedText1224(), null, null, null, null)],
            Apply = OpResolveRegeneration },
        new OpDefinition {
            Name = StringTable.CachedText320(), Group = StringTable.CachedText1225(),
            Description = StringTable.CachedText1226(),
            Params = [
                new ParamSpec(StringTable.CachedText323(), ParamType.String, false,
                    StringTable.CachedText1217(), null, null, null, null),
                new ParamSpec(StringTable.CachedText324(), ParamType.Int, false,
                    StringTable.CachedText1227(), 0d, null, null, null),
                new ParamSpec(StringTable.CachedText325(), ParamType.String, true,
                    StringTable.CachedText1228(), null, null, 2000, null),
                new ParamSpec(StringTable.CachedText321(), ParamType.Object, false,
                    StringTable.CachedText1220(), null, null, null, null),
                new ParamSpec(StringTable.CachedText326(), ParamType.String, false,
                    StringTable.CachedText1221(), null, null, null, null),
                new ParamSpec(StringTable.CachedText322(), ParamType.String, false,
                    StringTable.CachedText1229(), null, null, null, null)],
            Apply = OpRequestRegeneration },
    ];

    // ---- helpers ----------------------------------------------------------

    static string SideOf(JsonNode scene) =>
        PlanDoc.Str(scene, StringTable.CachedText166()) ?? StringTable.CachedText167();

    /// <summary>
    /// Returns the array under key, creating and attaching an empty one first when it is missing,
    /// so callers can Add to the result directly. A non-array value under the key is replaced.
    /// </summary>
    static JsonArray ArrayOf(JsonObject owner, string key) {
        if (owner[key] is JsonArray existing)
            return existing;
        JsonArray created = new();
        owner[key] = created;
        return created;
    }

    /// <summary>
    /// Removes key only when it holds an array with zero items. Remove operations call it after
    /// RemoveAt so an emptied list does not stay in the plan; ArrayOf recreates the list on the
    /// next add.
    /// </summary>
    static void DropIfEmpty(JsonObject owner, string key) {
        if (owner[key] is JsonArray { Count: 0 })
            owner.Remove(key);
    }

    /// <summary>
    /// Resolves the tag argument to the caption row of the scene's row array. The scene must have
    /// that array and the index must be below its Count before the row is read.
    /// </summary>
    static JsonObject TagRow(OpCall call, JsonObject scene) {
        int tag = call.ReqInt(StringTable.CachedText956());
        JsonArray rows = scene[StringTable.CachedText964()] as JsonArray;
        call.Check(rows != null && tag < rows.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText966()}{tag}");
        return rows[tag].AsObject();
    }

    /// <summary>
    /// Recomputes a caption row's layout through call.Ctx.Tool.LayoutTag from the document layout,
    /// the scene side, the pinned flag, two of the row's text fields and the anchor. An explicit
    /// anchor wins over the one stored in the row's layout object.
    /// </summary>
    static void Relayout(OpCall call, JsonObject scene, JsonObject row, string anchor = null) {
        JsonObject tag = row[StringTable.CachedText956()].AsObject();
        string place = anchor ?? PlanDoc.Str(tag, StringTable.CachedText967());
        // A place starting with the fixed prefix counts as pinned; a null place is never pinned.
        // OpSetCaptionAnchor refuses to re-anchor such rows.
        bool pinned = place?.StartsWith(StringTable.CachedText968(), StringComparison.Ordinal) == true;
        TagLayout layout = call.Ctx.Tool.LayoutTag(call.Document.Layout, SideOf(scene), pinned,
            PlanDoc.Str(row, StringTable.CachedText969()), PlanDoc.Str(row, StringTable.CachedText970()), place);
        // The overflow check runs before the row is written, so a rejected layout leaves the row's
        // old layout object in place.
        call.Check(!layout.Overflow,
            StringTable.CachedText971() + PlanDoc.Str(row, StringTable.CachedText969()) + StringTable.CachedText972());
        row[StringTable.CachedText956()] = layout.Tag;
    }

    /// <summary>
    /// Matching key for words and syllables: normalises the text, lower-cases it invariantly and
    /// keeps only letters and digits. For example "Hello," becomes "hello", and text made only of
    /// punctuation becomes empty.
    /// </summary>
    static string Fold(string text) =>
        new string(text.Normalize().ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());

    // lines each caption word up with the spoken syllables of its cue
    static void TimeWords(OpCall call, JsonObject scene, JsonObject row) {
        // Sets the timing mode to the default first, so every early return below leaves the row
        // untimed. Only a successful match at the end switches the mode and attaches the timed
        // word list.
        row[StringTable.CachedText973()] = StringTable.CachedText974();
        // Only rows of one kind that already carry a start time are timed.
        if (PlanDoc.Str(row, StringTable.CachedText975()) != StringTable.CachedText976()
            || row[StringTable.CachedText455()] == null)
            return;
        double rowTime = PlanDoc.Num(row, StringTable.CachedText455(), 0d);
        // Takes the last cue, in Ctx.Cues order, whose Start is at most 0.06 s after the row's
        // time. With cues starting at 0.5, 1.9 and 2.05 and a row at 2.00, all three qualify and
        // the cue at 2.05 is chosen.
        Cue matchedCue = call.Ctx.Cues.LastOrDefault(c => c.Start <= rowTime + 0.06);
        if (matchedCue == null)
            return;
        // Keeps the syllables of the chosen cue in their order within Ctx.Words; the forward
        // search below depends on that order.
        List<Syllable> syllables = call.Ctx.Words.Where(s => s.Cue == matchedCue.Index).ToList();
        // A null separator array splits on whitespace, and RemoveEmptyEntries drops the gaps left
        // by repeated spaces.
        string[] words = PlanDoc.Str(row, StringTable.CachedText969())
            .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        JsonArray timed = new();
        double last = rowTime;
        int matched = 0;
        int from = 0;
        foreach (string word in words) {
            string wordKey = Fold(word);
            // Searches from the syllable after the last hit, so matches only move forward and a
            // syllable is used at most once. A syllable matches when its folded text equals the
            // word's, or, for words longer than three characters, when it starts with the word's
            // first four folded characters. An empty folded word never matches.
            int hit = wordKey.Length == 0 ? -1 : syllables.FindIndex(from, s => {
                string folded = Fold(s.Text);
                return folded == wordKey
                    || wordKey.Length > 3 && folded.StartsWith(wordKey.Substring(0, 4), StringComparison.Ordinal);
            });
            // A matched word takes its syllable's start, never earlier than the row time. An
            // unmatched word takes the previous time plus FallbackStep. With the row at 1.0 and
            // words matching at 1.2, missing, then matching at 1.5, the times are 1.2, 1.28 and
            // 1.5.
            double at = hit >= 0 ? Math.Max(rowTime, syllables[hit].Start) : last + FallbackStep;
            if (hit >= 0) {
                matched++;
                from = hit + 1;
            }
            timed.Add(new JsonObject {
                [StringTable.CachedText977()] = word,
                [StringTable.CachedText455()] = Math.Round(at, 3) });
            last = at;
        }
        // Guards the division against an empty caption. Five words with four matches (0.8) keep
        // the timing; four words with three matches (0.75) leave the row in the default mode.
        if (words.Length == 0 || (double)matched / words.Length < MinMatchRatio)
            return;
        // Only reached when enough words matched: stores the timed list and switches the row's
        // timing mode to the key of that list.
        row[StringTable.CachedText312()] = timed;
        row[StringTable.CachedText973()] = StringTable.CachedText312();
    }

    /// <summary>
    /// Returns the scene's media object after checking that it exists and that its type field
    /// equals kind. Callers pass the type they need, so an operation meant for one media type is
    /// rejected on a scene holding another.
    /// </summary>
    static JsonObject Media(OpCall call, JsonObject scene, string kind = "image") {
        JsonObject media = scene[StringTable.CachedText249()] as JsonObject;
        call.Check(media != null,
            StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText978());
        call.Check(PlanDoc.Str(media, StringTable.CachedText250()) == kind,
            $"{StringTable.CachedText979()}{PlanDoc.SceneId(scene)}{StringTable.CachedText980()}{PlanDoc.Str(media, StringTable.CachedText250())}{StringTable.CachedText981()}{(kind == StringTable.CachedText326() ? StringTable.CachedText982() : kind)}");
        return media;
    }

    /// <summary>
    /// Copies the four CodeBackground values into a new JSON object. OpSetBackground and
    /// OpSetBackgroundById store it on image media.
    /// </summary>
    static JsonObject BackgroundNode(CodeBackground background) => new JsonObject {
        [StringTable.CachedText322()] = background.Id,
        [StringTable.CachedText983()] = background.Variant,
        [StringTable.CachedText762()] = background.FloorY,
        [StringTable.CachedText763()] = background.PersonPx };

    /// <summary>
    /// Finds the first object in the scene's cast array whose id equals the cast argument. A scene
    /// with no cast array or no such member fails the check.
    /// </summary>
    static JsonObject CastRow(OpCall call, JsonObject scene) {
        string targetId = call.ReqStr(StringTable.CachedText960());
        JsonObject row = (scene[StringTable.CachedText960()] as JsonArray)?.OfType<JsonObject>()
            .FirstOrDefault(c => PlanDoc.Str(c, StringTable.CachedText322()) == targetId);
        call.Check(row != null,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText984()}{targetId}{StringTable.CachedText912()}");
        return row;
    }

    /// <summary>
    /// Returns the scene step places away in document order, or null when that position falls
    /// outside the scene array. OpSetCastEnter, OpDropCast and OpAddFx use it with -1 and 1.
    /// </summary>
    static JsonObject Neighbour(PlanDoc doc, JsonObject scene, int step) {
        int at = doc.IndexOf(PlanDoc.SceneId(scene)) + step;
        if (at < 0 || at >= doc.ScenesArray.Count)
            return null;
        return doc.ScenesArray[at] as JsonObject;
    }

    /// <summary>
    /// Keeps the text after the last '/'. A path without a slash is returned whole, since
    /// LastIndexOf gives -1 and the substring starts at 0. Null gives a fixed fallback string.
    /// </summary>
    static string FileName(string src) =>
        src != null ? src.Substring(src.LastIndexOf('/') + 1) : StringTable.CachedText66();

    static string MascotFor(OpCall call, string file, string side) {
        string name = file.StartsWith(StringTable.CachedText985(), StringComparison.OrdinalIgnoreCase)
            ? file.Substring(4) : file;
        MascotPicture picture = call.Ctx.Choices.Mascots.GetValueOrDefault(name);
        if (side == StringTable.CachedText986() && picture != null && !picture.Mirrorable
            && picture.MirrorStandIn != null)
            return picture.MirrorStandIn;
        return name;
    }

    /// <summary>
    /// Writes the catalogue path for the mascot into the node and copies the rig's stored pose when
    /// one is an object. DeepClone is needed because a System.Text.Json node that already has a
    /// parent cannot be attached to another. With no stored pose the node's existing pose value is
    /// kept.
    /// </summary>
    static void SetMascot(OpCall call, JsonObject rig, string mascot) {
        string path = call.Ctx.Choices.MascotPath(mascot);
        rig[StringTable.CachedText454()] = path;
        if (call.Ctx.Choices.Rigs[path]?[StringTable.CachedText987()] is JsonObject pose)
            rig[StringTable.CachedText987()] = pose.DeepClone();
    }

    /// <summary>
    /// Shortens long text for summaries: a 50-character caption becomes its first 39 characters
    /// plus the fixed suffix. Text of 40 characters or fewer is returned as is.
    /// </summary>
    static string Clip(string text) =>
        text.Length > 40 ? text.Substring(0, 39) + StringTable.CachedText117() : text;

    /// <summary>
    /// Builds a note from the given id, frame and text. The author field is one fixed value when
    /// Ctx.Actor equals it and a second value otherwise, the status starts at a fixed value
    /// (OpResolveRegeneration later changes it), and the current UTC time is formatted with a fixed
    /// pattern. Optional region and image arguments are copied in, and the note is appended to the
    /// scene's notes array, which is created when missing.
    /// </summary>
    static JsonObject AddNote(OpCall call, JsonObject scene, int frame, string text, string id) {
        JsonObject note = new() {
            [StringTable.CachedText322()] = id,
            [StringTable.CachedText324()] = frame,
            [StringTable.CachedText325()] = text,
            [StringTable.CachedText988()] = call.Ctx.Actor == StringTable.CachedText290()
                ? StringTable.CachedText290() : StringTable.CachedText289(),
            [StringTable.CachedText989()] = StringTable.CachedText990(),
            [StringTable.CachedText991()] = DateTimeOffset.UtcNow.ToString(StringTable.CachedText483()) };
        JsonObject region = call.Obj(StringTable.CachedText321());
        if (region != null)
            note[StringTable.CachedText321()] = region.DeepClone();
        string image = call.Str(StringTable.CachedText326());
        if (image != null)
            note[StringTable.CachedText326()] = image;
        ArrayOf(scene, StringTable.CachedText870()).Add(note);
        return note;
    }

    /// <summary>
    /// Uses the scene argument when given; otherwise a frame is required and the scene is the one
    /// covering that frame. When no frame is given, the returned frame is the scene's start
    /// converted by FrameOf, so a call naming only a scene is placed at the scene's first frame.
    /// </summary>
    static (JsonObject, int) NoteTarget(OpCall call) {
        JsonObject scene = call.Has(StringTable.CachedText323()) ? call.Scene(StringTable.CachedText323()) : null;
        int? frame = call.Int(StringTable.CachedText324());
        if (scene == null) {
            call.Check(frame.HasValue, StringTable.CachedText992());
            scene = call.Document.SceneAtFrame(frame.Value);
            call.Check(scene != null, $"{StringTable.CachedText993()}{frame}{StringTable.CachedText994()}");
        }
        return (scene, frame ?? call.Document.FrameOf(PlanDoc.Start(scene)));
    }

    /// <summary>
    /// Replaces each saved scene, matched by id, with a deep clone of the entry's stored scene
    /// value. An unknown id throws OpRejected partway through, after the entries before it have
    /// already been swapped in. The summary lists the ids of all saved entries.
    /// </summary>
    static string RestoreScenes(PlanDoc doc, JsonArray saved) {
        foreach (JsonObject entry in saved.OfType<JsonObject>()) {
            string id = PlanDoc.Str(entry, StringTable.CachedText322());
            int at = doc.IndexOf(id);
            if (at < 0)
                throw new OpRejected(StringTable.CachedText995() + id + StringTable.CachedText912());
            doc.ScenesArray[at] = entry[StringTable.CachedText922()].DeepClone();
        }
        return StringTable.CachedText996()
            + string.Join(StringTable.CachedText173(), saved.OfType<JsonObject>().Select(ReadIdOf));
    }

    /// <summary>
    /// Maps the four AnchorChoices values to display text; any other value is returned unchanged.
    /// </summary>
    static string AnchorVi(string anchor) {
        if (anchor == StringTable.CachedText997()) return StringTable.CachedText1001();
        if (anchor == StringTable.CachedText998()) return StringTable.CachedText1002();
        if (anchor == StringTable.CachedText999()) return StringTable.CachedText1003();
        if (anchor == StringTable.CachedText1000()) return StringTable.CachedText1004();
        return anchor;
    }

    /// <summary>
    /// Maps enter and exit modes to display text and is also used for exit kinds in OpSetCastExit.
    /// Two different modes map to the same label, and unknown modes pass through unchanged.
    /// </summary>
    public static string EnterVi(string mode) {
        if (mode == StringTable.CachedText1005()) return StringTable.CachedText1012();
        if (mode == StringTable.CachedText1006()) return StringTable.CachedText1013();
        if (mode == StringTable.CachedText1007()) return StringTable.CachedText1014();
        if (mode == StringTable.CachedText1008()) return StringTable.CachedText1015();
        if (mode == StringTable.CachedText1009()) return StringTable.CachedText1014();
        if (mode == StringTable.CachedText1010()) return StringTable.CachedText1016();
        if (mode == StringTable.CachedText1011()) return StringTable.CachedText1017();
        return mode;
    }

    /// <summary>
    /// Flattens the current panel to a list of strings according to its kind. List entries give
    /// their text, a single-text panel gives its text, labelled entries give label pairs via
    /// ReadLabel, and the last kind joins a nested field with another field and trims the result.
    /// Any other source kind is rejected.
    /// </summary>
    static JsonObject ConvertPanel(OpCall call, JsonObject panel, string from, string to) {
        List<string> items;
        if (from == StringTable.CachedText1018())
            items = ((panel[StringTable.CachedText1022()] as JsonArray) ?? new JsonArray())
                .OfType<JsonObject>().Select(ReadText).ToList();
        else if (from == StringTable.CachedText1019())
            items = [PlanDoc.Str(panel, StringTable.CachedText325()) ?? StringTable.CachedText66()];
        else if (from == StringTable.CachedText1020())
            items = ((panel[StringTable.CachedText1022()] as JsonArray) ?? new JsonArray())
                .OfType<JsonObject>().Select(ReadLabel).ToList();
        else if (from == StringTable.CachedText1021())
            items = [(PlanDoc.Str(panel[StringTable.CachedText1023()], StringTable.CachedText1024())
                + StringTable.CachedText121() + PlanDoc.Str(panel, StringTable.CachedText1025())).Trim()];
        else
            throw OpCall.Reject(StringTable.CachedText1026() + from + StringTable.CachedText1027());

        // A list target keeps at most the first eight items (a twelve-item source loses the last
        // four) and carries the old panel's style over when one was set.
        if (to == StringTable.CachedText1018()) {
            JsonArray rows = new();
            foreach (string item in items.Take(8))
                rows.Add(new JsonObject { [StringTable.CachedText325()] = item });
            JsonObject list = new() {
                [StringTable.CachedText975()] = StringTable.CachedText1018(),
                [StringTable.CachedText1022()] = rows };
            string style = PlanDoc.Str(panel, StringTable.CachedText1028());
            if (style != null)
                list[StringTable.CachedText1028()] = style;
            return list;
        }
        // A single-text target joins all items with a fixed separator; the style is not carried
        // over on this path.
        if (to == StringTable.CachedText1019())
            return new JsonObject {
                [StringTable.CachedText975()] = StringTable.CachedText1019(),
                [StringTable.CachedText325()] = string.Join(StringTable.CachedText1029(), items) };
        // Any other target never returns a panel: the check only decides which of the two messages
        // ends the call.
        call.Check(from == StringTable.CachedText1020() && items.Count == 1, StringTable.CachedText1030());
        throw OpCall.Reject(StringTable.CachedText1031());
    }

    /// <summary>
    /// Id field of a saved or note entry; used to list ids in RestoreScenes' summary.
    /// </summary>
    static string ReadIdOf(JsonObject entry) => PlanDoc.Str(entry, StringTable.CachedText322());

    /// <summary>
    /// Text field of a list panel entry; a missing text becomes the fixed fallback string so the
    /// conversion never holds null.
    /// </summary>
    static string ReadText(JsonObject entry) =>
        PlanDoc.Str(entry, StringTable.CachedText325()) ?? StringTable.CachedText66();

    /// <summary>
    /// Joins two fields of a labelled entry with a fixed separator. A missing field becomes an
    /// empty part of the string.
    /// </summary>
    static string ReadLabel(JsonObject entry) =>
        PlanDoc.Str(entry, StringTable.CachedText1025()) + StringTable.CachedText171()
        + PlanDoc.Str(entry, StringTable.CachedText2195());

    /// <summary>
    /// Child array of a cast row, or nothing when missing; OpSetSide scans it for pending selector
    /// acts.
    /// </summary>
    static IEnumerable<JsonObject> ReadChildArray(JsonObject entry) =>
        ((entry[StringTable.CachedText2196()] as JsonArray) ?? new JsonArray()).OfType<JsonObject>();

    /// <summary>
    /// True for entries whose kind marks a pending selector; OpSetSide writes the new side onto
    /// these.
    /// </summary>
    static bool IsPendingSelector(JsonObject entry) =>
        PlanDoc.Str(entry, StringTable.CachedText975()) == StringTable.CachedText2197();

    /// <summary>
    /// True for move entries of the side-cut kind that OpSetSide writes and OpRemoveMove refuses to
    /// remove.
    /// </summary>
    static bool IsSideCut(JsonObject entry) =>
        PlanDoc.Str(entry, StringTable.CachedText975()) == StringTable.CachedText1036();

    /// <summary>
    /// Key of a background, used to list the valid keys when a lookup fails.
    /// </summary>
    static string BackgroundKey(CodeBackground background) => background.Key;

    /// <summary>
    /// Variant of a background, used to list the variants of one id when a lookup fails.
    /// </summary>
    static string BackgroundVariant(CodeBackground background) => background.Variant;

    /// <summary>
    /// Notes array of a scene, or nothing when the scene has none; the same key AddNote appends to.
    /// </summary>
    static IEnumerable<JsonObject> ReadSceneNotes(JsonObject scene) =>
        ((scene[StringTable.CachedText870()] as JsonArray) ?? new JsonArray()).OfType<JsonObject>();

    // ---- ops --------------------------------------------------------------

    static string OpRestore(OpCall call) =>
        RestoreScenes(call.Document, call.Args[StringTable.CachedText850()].AsArray());

    /// <summary>
    /// Replaces a caption's text with the trimmed argument, which must not be empty. The previous
    /// text is kept only for the summary.
    /// </summary>
    static string OpSetCaptionText(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = TagRow(call, scene);
        string text = call.ReqStr(StringTable.CachedText325()).Trim();
        call.Check(text.Length > 0, StringTable.CachedText2198());
        string before = PlanDoc.Str(row, StringTable.CachedText969());
        row[StringTable.CachedText969()] = text;
        // The old timed words and a second derived field are removed before TimeWords runs, so a
        // caption that no longer matches its syllables is left with no stale timing.
        row.Remove(StringTable.CachedText312());
        row.Remove(StringTable.CachedText2199());
        TimeWords(call, scene, row);
        // The flag is reset to false only when the row already carries it; rows without it are not
        // given one.
        if (row[StringTable.CachedText2200()] != null)
            row[StringTable.CachedText2200()] = false;
        // Layout runs after the text change because LayoutTag reads the row's text. If it
        // overflows, the call fails after the text and timing have already been changed on the
        // row.
        Relayout(call, scene, row);
        return $"{StringTable.CachedText2201()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2202()}{Clip(before ?? StringTable.CachedText66())}{StringTable.CachedText2203()}{Clip(text)}{StringTable.CachedText912()}";
    }

    /// <summary>
    /// A row whose flag is true loses the key; a missing or false flag becomes true. Rows carrying
    /// this flag are left out of the boxes that OpAddMove passes to MoveDx.
    /// </summary>
    static string OpToggleFlag(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = TagRow(call, scene);
        bool on = row[StringTable.CachedText2204()]?.GetValue<bool>() != true;
        if (on)
            row[StringTable.CachedText2204()] = true;
        else
            row.Remove(StringTable.CachedText2204());
        return $"{(on ? StringTable.CachedText2206() : StringTable.CachedText2205())}{StringTable.CachedText2207()}{Clip(PlanDoc.Str(row, StringTable.CachedText969()) ?? StringTable.CachedText66())}{StringTable.CachedText2208()}{PlanDoc.SceneId(scene)}";
    }

    /// <summary>
    /// Moves a caption to the time of the given cue. It drops one derived field and the timed words
    /// and resets the timing mode to the default; unlike OpSetCaptionText, it does not rerun
    /// TimeWords.
    /// </summary>
    static string OpSetCaptionCue(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = TagRow(call, scene);
        Cue cue = call.CueIn(scene, StringTable.CachedText958());
        row[StringTable.CachedText455()] = OpCall.AtOf(cue, scene);
        row.Remove(StringTable.CachedText2209());
        row[StringTable.CachedText973()] = StringTable.CachedText974();
        row.Remove(StringTable.CachedText312());
        return $"{StringTable.CachedText2210()}{Clip(PlanDoc.Str(row, StringTable.CachedText969()) ?? StringTable.CachedText66())}{StringTable.CachedText2211()}{cue.Index}{StringTable.CachedText2212()}{Clip(cue.Text)}{StringTable.CachedText2213()}";
    }

    /// <summary>
    /// Rejects rows whose stored anchor starts with the pinned prefix, then relays the row out with
    /// the requested anchor passed explicitly to Relayout.
    /// </summary>
    static string OpSetCaptionAnchor(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = TagRow(call, scene);
        call.Check(PlanDoc.Str(row[StringTable.CachedText956()], StringTable.CachedText967())
            ?.StartsWith(StringTable.CachedText968(), StringComparison.Ordinal) != true, StringTable.CachedText2214());
        string anchor = call.ReqStr(StringTable.CachedText967());
        Relayout(call, scene, row, anchor);
        return StringTable.CachedText2210() + Clip(PlanDoc.Str(row, StringTable.CachedText969()) ?? StringTable.CachedText66())
            + StringTable.CachedText2215() + AnchorVi(anchor);
    }

    /// <summary>
    /// Works only on image media, and is refused when the media's field holds the value that
    /// OpSetImage writes for images with a certain name prefix.
    /// </summary>
    static string OpSetBackground(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject media = Media(call, scene, StringTable.CachedText326());
        call.Check(PlanDoc.Str(media, StringTable.CachedText324()) != StringTable.CachedText2216(), StringTable.CachedText2217());
        string key = call.Str(StringTable.CachedText1088());
        string image = call.Str(StringTable.CachedText326());
        // Exactly one of background key and image name must be given: both or neither fail the
        // check.
        call.Check((key == null) != (image == null), StringTable.CachedText2218());
        if (key != null) {
            CodeBackground background = call.Ctx.Choices.FindBackground(key);
            call.Check(background != null,
                $"{StringTable.CachedText2219()}{key}{StringTable.CachedText925()}{string.Join(StringTable.CachedText173(), call.Ctx.Choices.Backgrounds.Select(BackgroundKey))}{StringTable.CachedText113()}");
            // The key path stores a background node and leaves the media's image path as it was.
            // The summary uses the background's Name.
            media[StringTable.CachedText2220()] = BackgroundNode(background);
            return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2221() + background.Name;
        }
        // The image path checks the name against the catalogue, drops any background node and
        // stores the catalogue path instead.
        call.Check(call.Ctx.Choices.Images.Contains(image),
            StringTable.CachedText2222() + image + StringTable.CachedText2223());
        media.Remove(StringTable.CachedText2220());
        media[StringTable.CachedText454()] = call.Ctx.Choices.ImagePath(image);
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2224() + image;
    }

    /// <summary>
    /// Switches the variant of the background already on the scene: the media must carry a
    /// background node with an id. The lookup key is that id, a fixed separator and the requested
    /// variant. A failed lookup lists every variant of the same id.
    /// </summary>
    static string OpSetBackgroundById(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject media = Media(call, scene, StringTable.CachedText326());
        string backgroundId = PlanDoc.Str(media[StringTable.CachedText2220()], StringTable.CachedText322());
        call.Check(backgroundId != null,
            StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2225());
        CodeBackground background = call.Ctx.Choices.FindBackground(
            backgroundId + StringTable.CachedText119() + call.ReqStr(StringTable.CachedText983()));
        call.Check(background != null,
            $"{StringTable.CachedText2226()}{backgroundId}{StringTable.CachedText2227()}{call.ReqStr(StringTable.CachedText983())}{StringTable.CachedText925()}{string.Join(StringTable.CachedText173(), call.Ctx.Choices.Backgrounds.Where(b => b.Id == backgroundId).Select(BackgroundVariant))}{StringTable.CachedText113()}");
        media[StringTable.CachedText2220()] = BackgroundNode(background);
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2228() + background.Name;
    }

    /// <summary>
    /// Swaps the rig's mascot for another picture of the same action. The current name comes from
    /// the rig's file after the same prefix strip MascotFor uses, and the requested file must be in
    /// SameAction for it (case-insensitive). The error message names the current picture's HanhVi,
    /// or a fixed fallback when it is unknown.
    /// </summary>
    static string OpSetMascot(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject rig = scene[StringTable.CachedText766()].AsObject();
        string mascotFile = call.ReqStr(StringTable.CachedText782());
        string current = FileName(PlanDoc.Str(rig, StringTable.CachedText454()));
        string name = current.StartsWith(StringTable.CachedText985(), StringComparison.OrdinalIgnoreCase)
            ? current.Substring(4) : current;
        IReadOnlyList<MascotPicture> same = call.Ctx.Choices.SameAction(name);
        call.Check(same.Any(p => p.File.Equals(mascotFile, StringComparison.OrdinalIgnoreCase)),
            $"{StringTable.CachedText2229()}{mascotFile}{StringTable.CachedText2230()}{call.Ctx.Choices.Mascots.GetValueOrDefault(name)?.HanhVi ?? StringTable.CachedText2231()}{StringTable.CachedText113()}");
        SetMascot(call, rig, MascotFor(call, mascotFile, SideOf(scene)));
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2232() + mascotFile;
    }

    /// <summary>
    /// Appends an act with the cue's time and the requested kind to the rig's act array, creating
    /// it when missing. The act goes to the end of the list rather than being sorted by time.
    /// </summary>
    static string OpAddAct(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        Cue cue = call.CueIn(scene, StringTable.CachedText958());
        ArrayOf(scene[StringTable.CachedText766()].AsObject(), StringTable.CachedText795()).Add(new JsonObject {
            [StringTable.CachedText455()] = OpCall.AtOf(cue, scene),
            [StringTable.CachedText975()] = call.ReqStr(StringTable.CachedText975()) });
        return $"{StringTable.CachedText2233()}{call.ReqStr(StringTable.CachedText975())}{StringTable.CachedText2234()}{cue.Index}{StringTable.CachedText2235()}{PlanDoc.SceneId(scene)}";
    }

    /// <summary>
    /// Removes one rig act by index after checking the array exists and the index is below its
    /// Count; the array is dropped once empty.
    /// </summary>
    static string OpRemoveAct(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject rig = scene[StringTable.CachedText766()].AsObject();
        JsonArray acts = rig[StringTable.CachedText795()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(acts != null && index < acts.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2236()}{index}");
        string kind = PlanDoc.Str(acts[index], StringTable.CachedText975());
        acts.RemoveAt(index);
        DropIfEmpty(rig, StringTable.CachedText795());
        return StringTable.CachedText2237() + kind + StringTable.CachedText2208() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Builds a move at the cue's time. The second and third MoveKinds values also get a horizontal
    /// offset from MoveDx; all other kinds are stored as time and kind only.
    /// </summary>
    static string OpAddMove(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        Cue cue = call.CueIn(scene, StringTable.CachedText958());
        string kind = call.ReqStr(StringTable.CachedText975());
        double moveTime = OpCall.AtOf(cue, scene);
        JsonObject rig = scene[StringTable.CachedText766()].AsObject();
        JsonObject move = new() {
            [StringTable.CachedText455()] = moveTime,
            [StringTable.CachedText975()] = kind };
        if (kind == StringTable.CachedText1042() || kind == StringTable.CachedText1043()) {
            // The file the offset is computed from is the last pose, in list order, whose time is
            // no later than the move (with a 1e-06 tolerance for rounding). Without one it falls
            // back to the rig's own file, and with neither the call fails.
            JsonObject lastPose = (rig[StringTable.CachedText1032()] as JsonArray)?.OfType<JsonObject>()
                .LastOrDefault(p => PlanDoc.Num(p, StringTable.CachedText455(), 0d) <= moveTime + 1e-06);
            string file = (lastPose != null ? PlanDoc.Str(lastPose, StringTable.CachedText454()) : null)
                ?? PlanDoc.Str(rig, StringTable.CachedText454());
            call.Check(file != null, StringTable.CachedText2238());
            // Each visible caption row contributes one tuple of four numbers from its layout
            // object, each defaulting to 0. Rows flagged by OpToggleFlag are left out.
            List<(double, double, double, double)> boxes =
                ((scene[StringTable.CachedText964()] as JsonArray) ?? new JsonArray()).OfType<JsonObject>()
                .Where(r => r[StringTable.CachedText2204()] == null)
                .Select(r => r[StringTable.CachedText956()])
                .Select(t => (PlanDoc.Num(t, StringTable.CachedText327(), 0d), PlanDoc.Num(t, StringTable.CachedText328(), 0d),
                              PlanDoc.Num(t, StringTable.CachedText329(), 0d), PlanDoc.Num(t, StringTable.CachedText330(), 0d)))
                .ToList();
            move[StringTable.CachedText2239()] =
                call.Ctx.Tool.MoveDx(file, kind, call.Document.Layout, SideOf(scene), boxes);
        }
        // The move is appended to the end of the rig's move list, not sorted.
        ArrayOf(rig, StringTable.CachedText866()).Add(move);
        return $"{StringTable.CachedText2233()}{kind}{StringTable.CachedText2234()}{cue.Index}{StringTable.CachedText2235()}{PlanDoc.SceneId(scene)}";
    }

    /// <summary>
    /// Removes a rig move by index, but refuses side-cut entries, which only OpSetSide adds and
    /// removes.
    /// </summary>
    static string OpRemoveMove(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject rig = scene[StringTable.CachedText766()].AsObject();
        JsonArray moves = rig[StringTable.CachedText866()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(moves != null && index < moves.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2240()}{index}");
        string kind = PlanDoc.Str(moves[index], StringTable.CachedText975());
        call.Check(kind != StringTable.CachedText1036(), StringTable.CachedText2241());
        moves.RemoveAt(index);
        DropIfEmpty(rig, StringTable.CachedText866());
        return StringTable.CachedText2242() + kind + StringTable.CachedText2208() + PlanDoc.SceneId(scene);
    }

    // turns every scene of a part to one side and keeps the cuts at its edges right
    static string OpSetSide(OpCall call) {
        // All scenes whose ids share the part returned by PartOf change together; the scene
        // argument only picks the part.
        string sceneGroup = PlanDoc.PartOf(PlanDoc.SceneId(call.Scene(StringTable.CachedText323())));
        string side = call.ReqStr(StringTable.CachedText166());
        // A snapshot list of scenes in document order; the boundary lookups below index into it.
        List<JsonObject> all = call.Document.Scenes.ToList();
        List<JsonObject> group = all.Where(s => PlanDoc.PartOf(PlanDoc.SceneId(s)) == sceneGroup).ToList();
        // For each scene in the part: store the new side, relayout every caption row (an overflow
        // fails the call partway through the part), and remap the rig file and every pose file
        // through MascotFor for the new side.
        foreach (JsonObject scene in group) {
            scene[StringTable.CachedText166()] = side;
            foreach (JsonObject row in ((scene[StringTable.CachedText964()] as JsonArray) ?? new JsonArray()).OfType<JsonObject>())
                Relayout(call, scene, row);
            JsonObject rig = scene[StringTable.CachedText766()].AsObject();
            string file = PlanDoc.Str(rig, StringTable.CachedText454());
            if (file != null)
                SetMascot(call, rig, MascotFor(call, FileName(file), side));
            foreach (JsonObject pose in ((rig[StringTable.CachedText1032()] as JsonArray) ?? new JsonArray()).OfType<JsonObject>()) {
                string poseFile = PlanDoc.Str(pose, StringTable.CachedText454());
                if (poseFile != null)
                    SetMascot(call, pose, MascotFor(call, FileName(poseFile), side));
            }
            List<JsonObject> cast = ((scene[StringTable.CachedText960()] as JsonArray) ?? new JsonArray())
                .OfType<JsonObject>().ToList();
            // A sole cast member without the field that OpSetCastExit and OpSetCastFlags clear
            // gets the new side written to it. Casts of two or more members are left alone.
            if (cast.Count == 1 && cast[0][StringTable.CachedText1033()] == null)
                cast[0][StringTable.CachedText1034()] = side;
            // Pending selector acts inside the cast rows are pointed at the new side as well.
            foreach (JsonObject act in cast.SelectMany(ReadChildArray).Where(IsPendingSelector))
                act[StringTable.CachedText1035()] = side;
        }
        // Boundaries are the first scene of the part and the scene just after its last one. For
        // scenes [A1, B1, B2, C1] and part B, these are index 1 and index 3.
        int first = all.IndexOf(group[0]);
        int after = all.IndexOf(group[group.Count - 1]) + 1;
        foreach (int at in new[] { first, after }) {
            // Index 0 has no scene before it, and an index equal to Count means the part ends the
            // plan, so both are skipped.
            if (at > 0 && at < all.Count) {
                JsonObject scene = all[at];
                JsonObject rig = scene[StringTable.CachedText766()].AsObject();
                // Old side cuts on the boundary scene are removed first, so a cut is never
                // duplicated and a side change that was undone leaves no stale cut.
                if (rig[StringTable.CachedText866()] is JsonArray moves) {
                    foreach (JsonObject cut in moves.OfType<JsonObject>().Where(IsSideCut).ToList())
                        moves.Remove(cut);
                    DropIfEmpty(rig, StringTable.CachedText866());
                }
                // A new cut, timed at the scene's start, is added only when the side of the scene
                // before differs from this scene's side.
                if (SideOf(all[at - 1]) != SideOf(scene))
                    ArrayOf(rig, StringTable.CachedText866()).Add(new JsonObject {
                        [StringTable.CachedText455()] = PlanDoc.Start(scene),
                        [StringTable.CachedText975()] = StringTable.CachedText1036() });
            }
        }
        return $"{StringTable.CachedText1037()}{sceneGroup}{StringTable.CachedText177()}{group.Count}{StringTable.CachedText1038()}{(side == StringTable.CachedText986() ? StringTable.CachedText1040() : StringTable.CachedText1039())}";
    }

    /// <summary>
    /// Sets how a cast member enters the scene and keeps the side field in step with the mode.
    /// </summary>
    static string OpSetCastEnter(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        string mode = call.ReqStr(StringTable.CachedText1115());
        // The carry-over mode is allowed only when the previous scene has a cast member with the
        // same id and its media path equals this scene's. A carried member has no side of its own.
        if (mode == StringTable.CachedText1008()) {
            JsonObject before = Neighbour(call.Document, scene, -1);
            JsonArray cast = before?[StringTable.CachedText960()] as JsonArray;
            bool carried = cast != null && cast.OfType<JsonObject>().Any(c =>
                PlanDoc.Str(c, StringTable.CachedText322()) == PlanDoc.Str(row, StringTable.CachedText322()));
            call.Check(carried && PlanDoc.Str(before[StringTable.CachedText249()], StringTable.CachedText454())
                == PlanDoc.Str(scene[StringTable.CachedText249()], StringTable.CachedText454()), StringTable.CachedText2243());
            row.Remove(StringTable.CachedText1117());
        } else if (mode == StringTable.CachedText1005() || mode == StringTable.CachedText1006()) {
            row[StringTable.CachedText1117()] = call.Str(StringTable.CachedText1117())
                ?? (PlanDoc.Num(row, StringTable.CachedText327(), 0d) < 0.5
                    ? StringTable.CachedText986() : StringTable.CachedText167());
        } else {
            row.Remove(StringTable.CachedText1117());
        }
        row[StringTable.CachedText1115()] = mode;
        return $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2245()}{EnterVi(mode)}";
    }

    /// <summary>
    /// Always clears the field that marks the member for OpSetSide. The carry-over kind removes the
    /// exit object; any other kind stores an exit of that kind timed at the scene's end.
    /// </summary>
    static string OpSetCastExit(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        string kind = call.ReqStr(StringTable.CachedText975());
        row.Remove(StringTable.CachedText1033());
        if (kind == StringTable.CachedText1008())
            row.Remove(StringTable.CachedText2246());
        else
            row[StringTable.CachedText2246()] = new JsonObject {
                [StringTable.CachedText975()] = kind,
                [StringTable.CachedText853()] = PlanDoc.End(scene) };
        return $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText121()}{(kind == StringTable.CachedText1008() ? StringTable.CachedText2248() : StringTable.CachedText2247() + EnterVi(kind))}";
    }

    /// <summary>
    /// Changes a cast member's picture to another image of the same character, as listed by
    /// SameCharacter for the row's id. When the catalogue has an ink object for that image, it is
    /// copied onto the row.
    /// </summary>
    static string OpSetCastImage(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        string image = call.ReqStr(StringTable.CachedText782());
        call.Check(call.Ctx.Choices.SameCharacter(PlanDoc.Str(row, StringTable.CachedText322())).Contains(image),
            StringTable.CachedText927() + image + StringTable.CachedText2249() + PlanDoc.Str(row, StringTable.CachedText322()));
        row[StringTable.CachedText454()] = call.Ctx.Choices.CastPath(image);
        if (call.Ctx.Choices.CastInk[image] is JsonObject ink)
            row[StringTable.CachedText987()] = ink.DeepClone();
        return $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2224()}{image}";
    }

    /// <summary>
    /// Removes a member from the scene and dropping the cast array when it empties, then repairs
    /// both neighbours.
    /// </summary>
    static string OpDropCast(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        string memberId = PlanDoc.Str(row, StringTable.CachedText322());
        scene[StringTable.CachedText960()].AsArray().Remove(row);
        DropIfEmpty(scene, StringTable.CachedText960());
        // If the next scene carries the same member over, it is turned into a sided entry using
        // the same x < 0.5 rule as OpSetCastEnter. This matters because a carry-over needs the
        // member in the previous scene.
        if (Neighbour(call.Document, scene, 1)?[StringTable.CachedText960()] is JsonArray nextCast) {
            JsonObject next = nextCast.OfType<JsonObject>().FirstOrDefault(c =>
                PlanDoc.Str(c, StringTable.CachedText322()) == memberId
                && PlanDoc.Str(c, StringTable.CachedText1115()) == StringTable.CachedText1008());
            if (next != null) {
                next[StringTable.CachedText1115()] = StringTable.CachedText1005();
                next[StringTable.CachedText1117()] = PlanDoc.Num(next, StringTable.CachedText327(), 0d) < 0.5
                    ? StringTable.CachedText986() : StringTable.CachedText167();
            }
        }
        // If the previous scene has the member with no exit and without the side-marker field, it
        // gets an exit of the first ExitModes kind timed at that scene's end.
        JsonObject previous = Neighbour(call.Document, scene, -1);
        if (previous != null && previous[StringTable.CachedText960()] is JsonArray previousCast) {
            JsonObject prior = previousCast.OfType<JsonObject>()
                .FirstOrDefault(c => PlanDoc.Str(c, StringTable.CachedText322()) == memberId);
            if (prior != null && prior[StringTable.CachedText2246()] == null && prior[StringTable.CachedText1033()] == null)
                prior[StringTable.CachedText2246()] = new JsonObject {
                    [StringTable.CachedText975()] = StringTable.CachedText1010(),
                    [StringTable.CachedText853()] = PlanDoc.End(previous) };
        }
        return StringTable.CachedText2250() + memberId + StringTable.CachedText2251() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Writes the fit value onto the scene's image media; the choice is limited by FitModes.
    /// </summary>
    static string OpSetFit(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        Media(call, scene, StringTable.CachedText326())[StringTable.CachedText1130()] = call.ReqStr(StringTable.CachedText1130());
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2252() + call.ReqStr(StringTable.CachedText1130());
    }

    /// <summary>
    /// Sets a catalogue image as the scene's media and drops any background node.
    /// </summary>
    static string OpSetImage(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject media = Media(call, scene, StringTable.CachedText326());
        string image = call.ReqStr(StringTable.CachedText326());
        call.Check(call.Ctx.Choices.Images.Contains(image),
            StringTable.CachedText2222() + image + StringTable.CachedText2223());
        media[StringTable.CachedText454()] = call.Ctx.Choices.ImagePath(image);
        media.Remove(StringTable.CachedText2220());
        // Images whose name starts with a fixed prefix (case-insensitive) get a marker value that
        // OpSetBackground checks; every other image clears it.
        if (image.StartsWith(StringTable.CachedText2253(), StringComparison.OrdinalIgnoreCase))
            media[StringTable.CachedText324()] = StringTable.CachedText2216();
        else
            media.Remove(StringTable.CachedText324());
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2254() + image;
    }

    /// <summary>
    /// Changes the kind of the panel held by the scene's media. Requesting the current kind returns
    /// a summary without touching the panel.
    /// </summary>
    static string OpSetPanelKind(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject panelMedia = Media(call, scene, StringTable.CachedText2255());
        JsonObject panel = panelMedia[StringTable.CachedText2256()].AsObject();
        string from = PlanDoc.Str(panel, StringTable.CachedText975());
        string to = call.ReqStr(StringTable.CachedText975());
        if (from == to)
            return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2257() + to;
        // The panel is replaced by a new object from ConvertPanel, so fields other than the
        // carried items (and the style, for a list target) are not kept.
        panelMedia[StringTable.CachedText2256()] = ConvertPanel(call, panel, from, to);
        return $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2258()}{from}{StringTable.CachedText1648()}{to}";
    }

    /// <summary>
    /// Adds a catalogue sound effect at the cue's time, with a volume of 0.35 when none is given.
    /// </summary>
    static string OpAddSfx(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        Cue cue = call.CueIn(scene, StringTable.CachedText958());
        string sfx = call.ReqStr(StringTable.CachedText454());
        call.Check(call.Ctx.Choices.Sfx.Contains(sfx), StringTable.CachedText2259() + sfx + StringTable.CachedText912());
        double startTimeValue = OpCall.AtOf(cue, scene);
        JsonArray sounds = ArrayOf(scene, StringTable.CachedText453());
        // An existing sound starting within 0.01 s of the same time is removed first, so the new
        // one replaces it. For example, a sound at 3.005 is replaced by a new one at 3.0. Only the
        // first such sound is removed, and the new one goes to the end of the list.
        JsonObject same = sounds.OfType<JsonObject>().FirstOrDefault(s =>
            Math.Abs(PlanDoc.Num(s, StringTable.CachedText455(), 0d) - startTimeValue) < 0.01);
        if (same != null)
            sounds.Remove(same);
        sounds.Add(new JsonObject {
            [StringTable.CachedText454()] = sfx,
            [StringTable.CachedText455()] = startTimeValue,
            [StringTable.CachedText456()] = call.Num(StringTable.CachedText456()) ?? 0.35 });
        return $"{StringTable.CachedText2260()}{FileName(sfx)}{StringTable.CachedText2261()}{cue.Index}{StringTable.CachedText2235()}{PlanDoc.SceneId(scene)}";
    }

    /// <summary>
    /// Removes one sound by index after checking the array exists and the index is below its Count;
    /// the array is dropped once empty.
    /// </summary>
    static string OpRemoveSfx(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonArray sounds = scene[StringTable.CachedText453()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(sounds != null && index < sounds.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2262()}{index}");
        string sfx = PlanDoc.Str(sounds[index], StringTable.CachedText454());
        sounds.RemoveAt(index);
        DropIfEmpty(scene, StringTable.CachedText453());
        return StringTable.CachedText2263() + FileName(sfx) + StringTable.CachedText2244() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Overwrites the volume of one sound, found by index, with the required volume argument. The
    /// summary formats that volume with a fixed pattern.
    /// </summary>
    static string OpSetSfxVolume(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonArray sounds = scene[StringTable.CachedText453()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(sounds != null && index < sounds.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2262()}{index}");
        sounds[index][StringTable.CachedText456()] = call.Num(StringTable.CachedText456());
        return $"{StringTable.CachedText2260()}{FileName(PlanDoc.Str(sounds[index], StringTable.CachedText454()))}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2264()}{call.Num(StringTable.CachedText456())?.ToString(StringTable.CachedText2080())}";
    }

    /// <summary>
    /// Adds or replaces a timed act entry on one cast member. The act code must be in the
    /// catalogue, and acts whose Prop equals a fixed value also require a prop argument.
    /// </summary>
    static string OpAddCastEntry(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        string actCode = call.ReqStr(StringTable.CachedText1152());
        ActChoice act = call.Ctx.Choices.Acts.FirstOrDefault(a => a.Code == actCode);
        call.Check(act != null, StringTable.CachedText927() + actCode + StringTable.CachedText2265());
        call.Check(act.Prop != StringTable.CachedText2266() || call.Has(StringTable.CachedText1155()),
            StringTable.CachedText927() + act.Name + StringTable.CachedText2267());
        // A given prop must be in ActProps.
        string prop = call.Str(StringTable.CachedText1155());
        if (prop != null)
            call.Check(call.Ctx.Choices.ActProps.Contains(prop),
                StringTable.CachedText2268() + prop + StringTable.CachedText912());
        string partner = call.Str(StringTable.CachedText1157());
        // A partner must be a different cast row of the same scene. ReferenceEquals excludes the
        // member's own row, so naming itself fails unless another row has the same id.
        if (partner != null) {
            bool present = ((scene[StringTable.CachedText960()] as JsonArray) ?? new JsonArray()).OfType<JsonObject>()
                .Any(c => PlanDoc.Str(c, StringTable.CachedText322()) == partner && !ReferenceEquals(c, row));
            call.Check(present,
                $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2269()}{partner}{StringTable.CachedText912()}");
        }
        double entryTime = OpCall.AtOf(call.CueIn(scene, StringTable.CachedText958()), scene);
        JsonObject entry = new() {
            [StringTable.CachedText455()] = entryTime,
            [StringTable.CachedText1152()] = actCode };
        // Only the optional text arguments that were given are copied onto the entry.
        foreach (string key in new[] { StringTable.CachedText1155(), StringTable.CachedText1157(), StringTable.CachedText1159() }) {
            string value = call.Str(key);
            if (value != null)
                entry[key] = value;
        }
        JsonArray acts = ArrayOf(row, StringTable.CachedText795());
        // With an index, the entry at that position is removed before insertion. The new entry
        // then takes its place by time order, not necessarily at the same index.
        int? replace = call.Int(StringTable.CachedText962());
        if (replace.HasValue) {
            int index = replace.Value;
            call.Check(index < acts.Count,
                $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2236()}{index}");
            acts.RemoveAt(index);
        }
        // Inserted after the leading run of entries timed at or before the new one, so a
        // time-sorted list stays sorted and equal times keep their arrival order. Times [1, 2, 4]
        // plus 3 give position 2 and [1, 2, 3, 4].
        acts.Insert(acts.OfType<JsonObject>()
            .TakeWhile(a => PlanDoc.Num(a, StringTable.CachedText455(), 0d) <= entryTime).Count(), entry);
        return $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText171()}{act.Name}";
    }

    /// <summary>
    /// Removes one act entry from a cast member by index; the member's act array is dropped once
    /// empty.
    /// </summary>
    static string OpRemoveCastEntry(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        JsonArray acts = row[StringTable.CachedText795()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(acts != null && index < acts.Count,
            $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2236()}{index}");
        string code = PlanDoc.Str(acts[index], StringTable.CachedText1152());
        acts.RemoveAt(index);
        DropIfEmpty(row, StringTable.CachedText795());
        return $"{StringTable.CachedText2250()}{code}{StringTable.CachedText2270()}{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}";
    }

    /// <summary>
    /// Resets a cast member's enter and exit state from one of four modes. Both the side-marker
    /// field and the side are cleared first, so each mode starts from the same base.
    /// </summary>
    static string OpSetCastFlags(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject row = CastRow(call, scene);
        string mode = call.ReqStr(StringTable.CachedText1165());
        row.Remove(StringTable.CachedText1033());
        row.Remove(StringTable.CachedText1117());
        // The second and fourth CastFlagModes enter with the first sided enter mode; the others
        // become carried over. No check is made here against the previous scene.
        bool entering = mode == StringTable.CachedText1041() || mode == StringTable.CachedText1070();
        row[StringTable.CachedText1115()] = entering ? StringTable.CachedText1005() : StringTable.CachedText1008();
        // An entering member with a cue argument starts at the cue's time; every other case starts
        // at the scene's start.
        row[StringTable.CachedText455()] = entering && call.Has(StringTable.CachedText958())
            ? OpCall.AtOf(call.CueIn(scene, StringTable.CachedText958()), scene)
            : PlanDoc.Start(scene);
        // The third and fourth CastFlagModes leave with an exit of the first ExitModes kind at the
        // scene's end; the other two have any exit removed.
        bool leaving = mode == StringTable.CachedText1069() || mode == StringTable.CachedText1070();
        if (leaving)
            row[StringTable.CachedText2246()] = new JsonObject {
                [StringTable.CachedText975()] = StringTable.CachedText1010(),
                [StringTable.CachedText853()] = PlanDoc.End(scene) };
        else
            row.Remove(StringTable.CachedText2246());
        string label;
        // Summary label per mode. The fourth mode, entering and leaving, falls to the last branch.
        if (mode == StringTable.CachedText1068())
            label = StringTable.CachedText2271();
        else if (mode == StringTable.CachedText1041())
            label = StringTable.CachedText1012();
        else if (mode == StringTable.CachedText1069())
            label = StringTable.CachedText1016();
        else
            label = StringTable.CachedText2272();
        return $"{PlanDoc.Str(row, StringTable.CachedText322())}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText171()}{label}";
    }

    /// <summary>
    /// Adds a catalogue effect to the scene's effects list, creating the list when missing.
    /// </summary>
    static string OpAddFx(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        string fxName = call.ReqStr(StringTable.CachedText1171());
        FxChoice fx = call.Ctx.Choices.FindFx(fxName);
        call.Check(fx != null, StringTable.CachedText927() + fxName + StringTable.CachedText2273());
        JsonArray effects = ArrayOf(scene, StringTable.CachedText2274());
        double fxTime;
        // One effect kind is limited to a single instance per scene. Names missing from the
        // catalogue never count as that kind. It also needs a previous scene whose media is the
        // image type, and is always timed at the scene's start.
        if (fx.Kind == StringTable.CachedText2275()) {
            call.Check(effects.OfType<JsonObject>().All(e =>
                    call.Ctx.Choices.FindFx(PlanDoc.Str(e, StringTable.CachedText1171()) ?? StringTable.CachedText66())?.Kind
                    != StringTable.CachedText2275()),
                StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2276());
            JsonObject before = Neighbour(call.Document, scene, -1);
            call.Check(before != null
                && PlanDoc.Str(before[StringTable.CachedText249()], StringTable.CachedText250()) == StringTable.CachedText326(),
                StringTable.CachedText2277() + PlanDoc.SceneId(scene) + StringTable.CachedText2278());
            fxTime = PlanDoc.Start(scene);
        } else {
            // All other kinds need a cue argument and take the cue's time.
            call.Check(call.Has(StringTable.CachedText958()), StringTable.CachedText2279());
            fxTime = OpCall.AtOf(call.CueIn(scene, StringTable.CachedText958()), scene);
        }
        string target = call.Str(StringTable.CachedText1157());
        JsonObject entry = new() {
            [StringTable.CachedText1171()] = fxName,
            [StringTable.CachedText455()] = fxTime };
        // Optional props are deep-cloned into the entry, so later edits to the call's arguments do
        // not reach the plan.
        JsonObject props = call.Obj(StringTable.CachedText1174());
        if (props != null)
            entry[StringTable.CachedText1174()] = props.DeepClone();
        if (target != null)
            entry[StringTable.CachedText1157()] = target;
        // Same ordered insertion as OpAddCastEntry: after every leading effect timed at or before
        // this one.
        int at = effects.OfType<JsonObject>()
            .TakeWhile(e => PlanDoc.Num(e, StringTable.CachedText455(), 0d) <= fxTime).Count();
        effects.Insert(at, entry);
        return $"{StringTable.CachedText2280()}{fxName}{StringTable.CachedText177()}{fx.Name}{StringTable.CachedText2281()}{PlanDoc.SceneId(scene)}";
    }

    /// <summary>
    /// Removes one effect by index after checking the array exists and the index is below its
    /// Count; the array is dropped once empty.
    /// </summary>
    static string OpRemoveFx(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonArray effects = scene[StringTable.CachedText2274()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(effects != null && index < effects.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2282()}{index}");
        string name = PlanDoc.Str(effects[index], StringTable.CachedText1171());
        effects.RemoveAt(index);
        DropIfEmpty(scene, StringTable.CachedText2274());
        return StringTable.CachedText2250() + name + StringTable.CachedText2251() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Replaces the whole props object of one effect with a deep clone of the argument. Keys
    /// missing from the new object are lost, unlike OpUpdateGfx, which merges.
    /// </summary>
    static string OpSetFxProps(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonArray effects = scene[StringTable.CachedText2274()] as JsonArray;
        int index = call.ReqInt(StringTable.CachedText962());
        call.Check(effects != null && index < effects.Count,
            $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2282()}{index}");
        effects[index][StringTable.CachedText1174()] = call.Obj(StringTable.CachedText1174()).DeepClone();
        return StringTable.CachedText2283() + PlanDoc.Str(effects[index], StringTable.CachedText1171())
            + StringTable.CachedText2244() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Edits the news settings of a scene; at least one of capture id, variant or the bool argument
    /// must be given.
    /// </summary>
    static string OpSetNews(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        call.Check(call.Has(StringTable.CachedText1186()) || call.Has(StringTable.CachedText983())
            || call.Has(StringTable.CachedText1189()), StringTable.CachedText2284());
        // A scene with a box object is edited there. Capture ids are checked against Captures, and
        // a false bool sets a marker that a true bool removes.
        if (scene[StringTable.CachedText867()] is JsonObject box) {
            string newsId = call.Str(StringTable.CachedText1186());
            if (newsId != null) {
                call.Check(call.Ctx.Choices.Captures.Any(c => c.Id == newsId),
                    StringTable.CachedText2285() + newsId + StringTable.CachedText2223());
                box[StringTable.CachedText322()] = newsId;
            }
            string variant = call.Str(StringTable.CachedText983());
            if (variant != null)
                box[StringTable.CachedText983()] = variant;
            if (call.Has(StringTable.CachedText1189())) {
                if (call.Bool(StringTable.CachedText1189()) == false)
                    box[StringTable.CachedText2286()] = true;
                else
                    box.Remove(StringTable.CachedText2286());
            }
            return $"{StringTable.CachedText2287()}{PlanDoc.SceneId(scene)}{StringTable.CachedText171()}{PlanDoc.Str(box, StringTable.CachedText322())}{StringTable.CachedText2288()}{PlanDoc.Str(box, StringTable.CachedText983())}";
        }
        // Without a box, the scene's media must be of one fixed type. Only capture id and variant
        // are applied there; the bool argument has no effect on this path.
        JsonObject media = Media(call, scene, StringTable.CachedText776());
        string captureKey = call.Str(StringTable.CachedText1186());
        if (captureKey != null) {
            call.Check(call.Ctx.Choices.Captures.Any(c => c.Id == captureKey),
                StringTable.CachedText2285() + captureKey + StringTable.CachedText2223());
            media[StringTable.CachedText322()] = captureKey;
        }
        string style = call.Str(StringTable.CachedText983());
        if (style != null)
            media[StringTable.CachedText983()] = style;
        return $"{StringTable.CachedText2289()}{PlanDoc.SceneId(scene)}{StringTable.CachedText171()}{PlanDoc.Str(media, StringTable.CachedText322())}{StringTable.CachedText2288()}{PlanDoc.Str(media, StringTable.CachedText983()) ?? StringTable.CachedText1057()}";
    }

    /// <summary>
    /// Stores the scene kind. The fifth SceneKinds value also removes the media, the box, one more
    /// scene field and one rig field, so no leftover visuals stay attached.
    /// </summary>
    static string OpSetSceneKind(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        string kind = call.ReqStr(StringTable.CachedText975());
        scene[StringTable.CachedText438()] = kind;
        if (kind == StringTable.CachedText1066()) {
            scene.Remove(StringTable.CachedText249());
            scene.Remove(StringTable.CachedText867());
            scene.Remove(StringTable.CachedText2290());
            if (scene[StringTable.CachedText766()] is JsonObject rig)
                rig.Remove(StringTable.CachedText2291());
        }
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2292() + kind;
    }

    /// <summary>
    /// Turns the scene into a generated graphic of the catalogue kind that La accepts for the
    /// requested name. Every prop key must appear in the kind's ThamSo.
    /// </summary>
    static string OpAddGfx(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        string kindName = call.ReqStr(StringTable.CachedText975());
        GfxKind gfx = call.Ctx.Choices.GfxKinds.FirstOrDefault(g => g.La(kindName));
        call.Check(gfx != null, StringTable.CachedText2293() + kindName + StringTable.CachedText2294());
        JsonObject props = call.Obj(StringTable.CachedText1174());
        foreach (KeyValuePair<string, JsonNode> pair in props) {
            string key = pair.Key;
            call.Check(gfx.ThamSo.Contains(key),
                $"{StringTable.CachedText2295()}{kindName}{StringTable.CachedText2296()}{key}{StringTable.CachedText912()}");
        }
        // The media is replaced outright: the type used by OpUpdateGfx, the kind's Kieu, a deep
        // clone of the props and a fixed true flag.
        scene[StringTable.CachedText249()] = new JsonObject {
            [StringTable.CachedText250()] = StringTable.CachedText2184(),
            [StringTable.CachedText975()] = gfx.Kieu,
            [StringTable.CachedText1174()] = props.DeepClone(),
            [StringTable.CachedText2297()] = true };
        // The scene kind stays as the third SceneKinds value when it already is; any other kind
        // becomes the second.
        scene[StringTable.CachedText438()] = PlanDoc.Str(scene, StringTable.CachedText438()) == StringTable.CachedText1064()
            ? StringTable.CachedText1064() : StringTable.CachedText1063();
        scene[StringTable.CachedText2298()] = StringTable.CachedText1171();
        // Caption rows and cast are removed, the rig gets a fixed value in one field and loses its
        // moves, since the graphic replaces what they described.
        scene.Remove(StringTable.CachedText964());
        scene.Remove(StringTable.CachedText960());
        if (scene[StringTable.CachedText766()] is JsonObject rig) {
            rig[StringTable.CachedText2291()] = StringTable.CachedText2299();
            rig.Remove(StringTable.CachedText866());
        }
        return StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2300() + gfx.Ten;
    }

    /// <summary>
    /// Merges props into an existing generated graphic, found through the same media type OpAddGfx
    /// writes.
    /// </summary>
    static string OpUpdateGfx(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject gfx = Media(call, scene, StringTable.CachedText2184());
        GfxKind kind = call.Ctx.Choices.GfxKinds.FirstOrDefault(g => g.La(PlanDoc.Str(gfx, StringTable.CachedText975())));
        JsonObject props = (gfx[StringTable.CachedText1174()] as JsonObject) ?? new JsonObject();
        // Keys are checked against ThamSo only when the stored kind is still in the catalogue;
        // otherwise any key is accepted. A null value is stored as null rather than removing the
        // key.
        foreach (KeyValuePair<string, JsonNode> pair in call.Obj(StringTable.CachedText1174())) {
            string key = pair.Key;
            call.Check(kind == null || kind.ThamSo.Contains(key),
                $"{StringTable.CachedText2295()}{PlanDoc.Str(gfx, StringTable.CachedText975())}{StringTable.CachedText2296()}{key}{StringTable.CachedText912()}");
            props[key] = pair.Value?.DeepClone();
        }
        // Assigning back is what attaches the props object when the media had none and a new one
        // was created above.
        gfx[StringTable.CachedText1174()] = props;
        return StringTable.CachedText2301() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Links a claim to the scene's box. Both the claim id and the capture id must be in the
    /// catalogue, and the scene must already have a box; the capture id overwrites the box's id.
    /// </summary>
    static string OpAddClaim(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        string claimId = call.ReqStr(StringTable.CachedText1204());
        call.Check(call.Ctx.Choices.Claims.Any(c => c.Id == claimId),
            StringTable.CachedText2302() + claimId + StringTable.CachedText2303());
        string captureId = call.ReqStr(StringTable.CachedText1186());
        call.Check(call.Ctx.Choices.Captures.Any(c => c.Id == captureId),
            StringTable.CachedText2285() + captureId + StringTable.CachedText2223());
        JsonObject box = scene[StringTable.CachedText867()] as JsonObject;
        call.Check(box != null, StringTable.CachedText965() + PlanDoc.SceneId(scene) + StringTable.CachedText2304());
        box[StringTable.CachedText322()] = captureId;
        box[StringTable.CachedText1204()] = claimId;
        return $"{StringTable.CachedText2305()}{claimId}{StringTable.CachedText2244()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2306()}{captureId}";
    }

    /// <summary>
    /// Replaces the scene media with a catalogue photo: image type, the photo's Src, the third fit
    /// value and its GhiCong. It also sets the first scene kind and a fixed value in the same scene
    /// field OpAddGfx writes. The summary shows the photo's License.
    /// </summary>
    static string OpAddRealPhoto(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        string photoId = call.ReqStr(StringTable.CachedText1209());
        RealPhoto photo = call.Ctx.Choices.RealPhotos.FirstOrDefault(p => p.Id == photoId);
        call.Check(photo != null, StringTable.CachedText2307() + photoId + StringTable.CachedText2223());
        scene[StringTable.CachedText249()] = new JsonObject {
            [StringTable.CachedText250()] = StringTable.CachedText326(),
            [StringTable.CachedText454()] = photo.Src,
            [StringTable.CachedText1130()] = StringTable.CachedText1056(),
            [StringTable.CachedText2308()] = photo.GhiCong };
        scene[StringTable.CachedText438()] = StringTable.CachedText1062();
        scene[StringTable.CachedText2298()] = StringTable.CachedText2309();
        return $"{StringTable.CachedText965()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2310()}{photoId}{StringTable.CachedText177()}{photo.License}{StringTable.CachedText113()}";
    }

    /// <summary>
    /// A true flag marks the image media as flipped. False or a missing value removes the mark, so
    /// only the marked state is stored.
    /// </summary>
    static string OpSetFlip(OpCall call) {
        JsonObject scene = call.Scene(StringTable.CachedText323());
        JsonObject media = Media(call, scene, StringTable.CachedText326());
        if (call.Bool(StringTable.CachedText1025()).GetValueOrDefault())
            media[StringTable.CachedText2311()] = true;
        else
            media.Remove(StringTable.CachedText2311());
        return (call.Bool(StringTable.CachedText1025()).GetValueOrDefault() ? StringTable.CachedText2313() : StringTable.CachedText2312())
            + StringTable.CachedText2314() + PlanDoc.SceneId(scene);
    }

    /// <summary>
    /// Adds a free note to the scene and frame picked by NoteTarget.
    /// </summary>
    static string OpAddNote(OpCall call) {
        (JsonObject scene, int frame) = NoteTarget(call);
        // A generated id is filled into the call's id argument and then read back with ReqStr, so
        // the note and the call's stored arguments carry the same id.
        call.Fill(StringTable.CachedText322(), NewId.Short(StringTable.CachedText2315()));
        AddNote(call, scene, frame, call.ReqStr(StringTable.CachedText325()).Trim(), call.ReqStr(StringTable.CachedText322()));
        return $"{StringTable.CachedText2316()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2202()}{Clip(call.ReqStr(StringTable.CachedText325()))}{StringTable.CachedText912()}";
    }

    /// <summary>
    /// Finds a note by id across the notes of all scenes, taking the first match in scene order.
    /// Its status is set to the value that marks it resolved, replacing the initial status AddNote
    /// gives.
    /// </summary>
    static string OpResolveRegeneration(OpCall call) {
        string noteId = call.ReqStr(StringTable.CachedText332());
        JsonObject note = call.Document.Scenes.SelectMany(ReadSceneNotes)
            .FirstOrDefault(n => PlanDoc.Str(n, StringTable.CachedText322()) == noteId);
        call.Check(note != null, StringTable.CachedText2317() + noteId + StringTable.CachedText912());
        note[StringTable.CachedText989()] = StringTable.CachedText2318();
        return StringTable.CachedText2319() + Clip(PlanDoc.Str(note, StringTable.CachedText325()) ?? StringTable.CachedText66())
            + StringTable.CachedText912();
    }

    /// <summary>
    /// Same flow as OpAddNote with a different id prefix. The resolved scene id and frame are also
    /// written back into call.Args, so a call given only a frame ends up naming its scene, and a
    /// call given only a scene ends up with the scene's start frame.
    /// </summary>
    static string OpRequestRegeneration(OpCall call) {
        (JsonObject scene, int frame) = NoteTarget(call);
        call.Fill(StringTable.CachedText322(), NewId.Short(StringTable.CachedText1309()));
        call.Fill(StringTable.CachedText323(), PlanDoc.SceneId(scene));
        call.Args[StringTable.CachedText324()] = frame;
        AddNote(call, scene, frame, call.ReqStr(StringTable.CachedText325()).Trim(), call.ReqStr(StringTable.CachedText322()));
        return $"{StringTable.CachedText2320()}{PlanDoc.SceneId(scene)}{StringTable.CachedText2202()}{Clip(call.ReqStr(StringTable.CachedText325()))}{StringTable.CachedText912()}";
    }
}
