/*
 * Builds an editable view of one scene node from a plan's JSON, for the user interface. The
 * constructor reads the scene's JsonObject once. It picks the cues whose start falls inside the
 * scene and turns the scene's tags, mascot acts and moves, cast, sound effects and text overlays
 * into row objects and choice lists. This class does not write to the JSON itself: each edit
 * becomes an Op, and Do passes it to the main view model's DoAsync. The ready flag is false during
 * construction and while RebuildCastActs runs, so the change handlers that send ops react only to
 * user edits. Static fields carry the last act tab, fx tab and fx situation from one instance to
 * the next.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Encodings.Web;
using IxtaVel.App.Resources;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// Editable view of one Scene inside a plan. Only cues that belong here.
/// </summary>
public sealed partial class SceneDetail : ObservableObject
{
    /// <summary>
    /// The main view model. Do sends every op through it, and the store-backed lists and the
    /// side-conflict state are read from it.
    /// </summary>
    private readonly MainViewModel vm;
    /// <summary>
    /// Stays false until the constructor's last step, and RebuildCastActs clears it for as long as
    /// it runs. Change handlers test it, so values assigned during setup send no ops.
    /// </summary>
    private bool ready;
    private readonly string sceneId;
    private readonly string header;
    private readonly string times;
    private readonly string lines;
    private readonly string side;
    private readonly string currentAction;
    private readonly bool hasPictureSlot;
    private readonly bool hasImageSlot;
    private readonly bool hasGraphic;
    private readonly bool hasMascotPicture;
    /// <summary>
    /// Each key is a cue's Index as text. AddAct, AddMove, AddSfx, PickAct and PickFx call
    /// int.Parse on these keys.
    /// </summary>
    private readonly IReadOnlyList<Choice> cueChoices;
    private readonly IReadOnlyList<Choice> backgrounds;
    private readonly IReadOnlyList<Choice> images;
    private readonly IReadOnlyList<Choice> sfxFiles;
    private readonly List<TagEdit> tags = new();
    private readonly List<MascotChoice> mascotPictures = new();
    private readonly List<LineEdit> acts = new();
    private readonly List<LineEdit> moves = new();
    private readonly List<CastEdit> cast = new();
    private readonly List<SfxEdit> sfx = new();
    private readonly List<LineEdit> fx = new();
    /// <summary>
    /// The scene's CastList objects, in order. RebuildCastActs finds the selected member by
    /// Character, and leaves it out of the targets by reference identity.
    /// </summary>
    private readonly List<JsonObject> castNodes;
    private readonly PlanDoc planDoc;
    private readonly JsonObject sceneNode;
    private readonly IReadOnlyList<ActChoice> allActs;
    private readonly bool hasCast;
    private readonly IReadOnlyList<Choice> actCast;
    private readonly IReadOnlyList<Choice> actTabs;
    private readonly IReadOnlyList<Choice> actProps;

    [ObservableProperty]
    private IReadOnlyList<ActChoice> actsShown = Array.Empty<ActChoice>();

    [ObservableProperty]
    private IReadOnlyList<LineEdit> castActs = Array.Empty<LineEdit>();

    [ObservableProperty]
    private IReadOnlyList<Choice> actTargets = Array.Empty<Choice>();

    [ObservableProperty]
    private Choice? selectedCast;

    [ObservableProperty]
    private Choice? actTab;

    [ObservableProperty]
    private Choice? newCastActCue;

    [ObservableProperty]
    private Choice? newActProp;

    [ObservableProperty]
    private Choice? newActTarget;

    [ObservableProperty]
    private Choice? presence;

    private readonly IReadOnlyList<FxChoice> allFx;
    private readonly IReadOnlyList<Choice> fxTabs;
    private readonly IReadOnlyList<Choice> fxSituations;

    [ObservableProperty]
    private IReadOnlyList<FxChoice> fxShown = Array.Empty<FxChoice>();

    [ObservableProperty]
    private Choice? fxTab;

    [ObservableProperty]
    private Choice? fxSituation;

    [ObservableProperty]
    private Choice? newFxCue;

    /// <summary>
    /// These three are static, so every SceneDetail instance shares them. A newly built scene
    /// reopens on the tab and situation that were picked last.
    /// </summary>
    private static string lastActTab = AppText.JA();
    private static string lastFxTab = "time_place";
    /// <summary>
    /// An empty key here means no situation filter, because IsInFxSituation lets every entry
    /// through for an empty key.
    /// </summary>
    private static string lastFxSituation = "";

    private readonly bool hasNewsCard;
    private readonly bool hasOwnGraphic;
    private readonly string ownGraphic;
    private readonly IReadOnlyList<Choice> captures;
    private readonly IReadOnlyList<Choice> newsVariants;

    [ObservableProperty]
    private Choice? capture;

    [ObservableProperty]
    private Choice? newsVariant;

    private readonly IReadOnlyList<string> sceneKinds =
        [AppText.hB(), AppText.hb(), AppText.hC(), AppText.hc(), AppText.hD(), AppText.hd()];

    private readonly IReadOnlyList<string> cardVariants =
        [AppText.dn(), AppText.hE(), AppText.he(), AppText.hF(), AppText.hf(), AppText.hG()];

    /// <summary>
    /// Every readonly field is computed once here from the scene node. They do not follow later
    /// changes to the node.
    /// </summary>
    public SceneDetail(MainViewModel vm, PlanStore store, PlanDoc plan, JsonObject scene,
        IReadOnlyList<Cue> cues)
    {
        this.vm = vm;
        sceneId = PlanDoc.SceneId(scene);
        var start = PlanDoc.Start(scene);
        var end = PlanDoc.End(scene);
        header = $"Scene {SceneId}";
        times = $"{MainViewModel.TimeOf(plan.FrameOf(start))} → {MainViewModel.TimeOf(plan.FrameOf(end))}  ·  {PlanDoc.SecText(end - start)}";
        // A cue belongs to the scene when start - 0.06 <= cue.Start < end. For a scene from 10.0
        // to 14.0, a cue at 9.95 is kept because 9.95 >= 9.94, and a cue at 14.0 is dropped.
        var here = cues.Where(k => k.Start >= start - 0.06 && k.Start < end).ToList();
        cueChoices = here.Select(k => new Choice($"{k.Index}", $"#{k.Index} {k.Text}")).ToList();
        lines = string.Join("  ·  ", here.Select(k => k.Text));
        // Falls back to "normal" when SceneType is missing.
        side = PlanDoc.Str(scene, "SceneType") ?? "normal";

        var choices = store.Choices;

        var content = scene["Content"] as JsonObject;
        var kind = PlanDoc.Str(content, "ContentType");
        // A missing BackgroundImageFile gives null, and null is not equal to "". Only an empty
        // string turns the slot off.
        hasPictureSlot = kind == "DrawImageBoardBasic" && PlanDoc.Str(content, "BackgroundImageFile") != "";
        hasImageSlot = kind == "ImageContent";
        hasGraphic = kind == "GraphicContent";
        var backgroundList = new List<Choice>();
        backgroundList.AddRange(choices.Backgrounds.Select(k => new Choice(k.Key, k.Name)));
        backgrounds = backgroundList;
        var imageList = new List<Choice>();
        imageList.AddRange(choices.Images.Select(k => new Choice(k, k)));
        images = imageList;
        var backgroundNode = content?["Scene"] as JsonObject;
        // The lookup key joins the Scene node's Path, a separator from AppText and its caption, so
        // it must match the way Backgrounds keys are formed. Writing the backing field directly
        // means OnBackgroundChanged does not run.
        background = backgroundNode == null ? null : Backgrounds.FirstOrDefault(k =>
            k.Key == PlanDoc.Str(backgroundNode, "Path") + AppText.fc() + PlanDoc.Str(backgroundNode, "caption"));
        // The image is looked up only when there is no Scene background node. It is matched by the
        // last path segment, so "x/y/pic.png" is matched as "pic.png".
        if (backgroundNode == null)
            image = PlanDoc.Str(content, "ImageInPublicPath") is { } publicPath
                ? Images.FirstOrDefault(k =>
                    k.Key == publicPath.Split('/')[^1])
                : null;
        // No match leaves the field null. The backing field is set directly, so no op is sent.
        effect = EffectChoices.FirstOrDefault(k => k.Key == PlanDoc.Str(content, "EffectInDefaultPath"));
        graphic = GraphicChoices.FirstOrDefault(k => k.Key == PlanDoc.Str(content?["GraphicKind"], "ActionName"));

        // n counts only JsonObject entries, so a tag's index is its position among the object
        // entries of TagList.
        var n = 0;
        foreach (var t in (scene["TagList"] as JsonArray ?? new()).OfType<JsonObject>())
        {
            var tagStart = PlanDoc.Num(t, "StartTime", 0);
            // Only tags that have a CueIDList get a cue: the last scene cue that starts at or
            // before the tag's start + 0.06. With cues at 10.0 and 12.0, a tag at 11.97 gives
            // 12.03, so it gets the cue at 12.0.
            var cue = t["CueIDList"] == null ? null : here.LastOrDefault(k => k.Start <= tagStart + 0.06);
            var tagType = PlanDoc.Str(t[AppText.hK()], "TagHTMLType") ?? "";
            // The flag passed after the tag type is true when that type starts with "clser-",
            // compared ordinally and case-sensitively.
            var row = new TagEdit(this, n++, PlanDoc.Str(t, "Code") ?? "",
                t["autoRemoved"] != null,
                tagType, tagType.StartsWith("clser-", StringComparison.Ordinal),
                CueChoices,
                cue == null ? null : CueChoices.FirstOrDefault(k => k.Key == cue.Index.ToString()));
            row.Ready();
            Tags.Add(row);
        }

        var graphicNode = scene["GraphicContent"] as JsonObject;
        var imagePath = PlanDoc.Str(graphicNode, "ImageInPublicPath");
        var imageFile = imagePath?.Split('/')[^1];
        // A picked file name starting with "og_" (any case) has its first three characters dropped
        // before looking up poses of the same action. Example: "og_wave.png" is looked up as
        // "wave.png", since the slice starts at index 3.
        var pickedName = imageFile != null && imageFile.StartsWith("og_", StringComparison.OrdinalIgnoreCase)
            ? imageFile[3..]
            : imageFile;
        // SameAction receives the name with the "og_" prefix removed, and can receive null when
        // the GraphicContent has no image path.
        foreach (var k in choices.SameAction(pickedName))
        {
            MascotPictures.Add(new MascotChoice(
                k.File,
                Path.Combine(store.PublicDir, "anh_path", plan.Slug, "GraphicContent", k.File),
                k.Expression ?? k.File,
                k.File.Equals(pickedName, StringComparison.OrdinalIgnoreCase)));
        }

        // Depends only on whether an image path exists, not on how many poses were found.
        hasMascotPicture = imageFile != null;
        currentAction = !HasMascotPicture
            ? "-"
            : MascotPictures.Count > 1 ? "Thiếu tư thế — chọn bên dưới" : "Tư thế này";

        n = 0;
        var actNodes = graphicNode?["Acts"] as JsonArray ?? new JsonArray();
        foreach (var raw in actNodes.OfType<JsonObject>())
        {
            // A fresh copy of the counter is made on each pass. Every row's closure then sends its
            // own index instead of the counter's final value.
            var i = n++;
            // Shows the label from ActChoices that matches the Action key, and falls back to the
            // raw ActionName.
            var name = ActChoices.FirstOrDefault(k => k.Key == PlanDoc.Str(raw, "Action"))?.Text
                       ?? PlanDoc.Str(raw, "ActionName");
            Acts.Add(new LineEdit(() => Do(Op.Of("MascotAct", new { SceneId, I = i })))
            {
                Text = name + "  ·  " + MainViewModel.TimeOf(plan.FrameOf(PlanDoc.Num(raw, "StartTime", 0)))
            });
        }

        n = 0;
        var moveNodes = graphicNode?["Moves"] as JsonArray ?? new JsonArray();
        foreach (var raw in moveNodes.OfType<JsonObject>())
        {
            var i = n++;
            var name = PlanDoc.Str(raw, "ActionName");
            Moves.Add(new LineEdit(() => Do(Op.Of("MascotMove", new { SceneId, I = i })))
            {
                // A "None" move gets a fixed label and cannot be removed.
                Text = (name == "None" ? "Đứng yên" : MoveChoices.FirstOrDefault(k => k.Key == name)?.Text ?? name)
                    + "  ·  " + MainViewModel.TimeOf(plan.FrameOf(PlanDoc.Num(raw, "StartTime", 0))),
                CanRemove = name != "None",
            });
        }

        foreach (var raw in (scene["CastList"] as JsonArray ?? new()).OfType<JsonObject>())
        {
            var canon = PlanDoc.Str(raw, "Character");
            var picName = PlanDoc.Str(raw, "ImageInPublicPath")?.Split('/')[^1];
            // The picture path is built only when ImageInPublicPath exists. Otherwise the row gets
            // null for both the path and the file name.
            var pic = picName == null ? null
                : Path.Combine(store.PublicDir, "anh_path", plan.Slug, "characters",
                    picName);
            var row = new CastEdit(this, canon, pic,
                "CastList[" + canon,
                PlanDoc.Str(raw, "TypeTag"), PlanDoc.Str(raw["ActorName"], "FullName"),
                choices.SameCharacter(canon)
                    .Select(k => new Choice(k, k)).ToList(), picName);
            row.Ready();
            Cast.Add(row);
        }

        n = 0;
        foreach (var raw in (scene["SoundEffectList"] as JsonArray ?? new()).OfType<JsonObject>())
        {
            // The label is the file name, then the start time. Volume defaults to 1 when
            // VolumePercent is missing.
            var row = new SfxEdit(this, n++, $"{PlanDoc.Str(raw, "ImageInPublicPath")?.Split('/')[^1]}  ·  {MainViewModel.TimeOf(plan.FrameOf(PlanDoc.Num(raw, "StartTime", 0)))}",
                PlanDoc.Num(raw, "VolumePercent", 1));
            row.Ready();
            Sfx.Add(row);
        }

        var sfxList = new List<Choice>();
        // Replace removes every ".m4a" from the label only. The key keeps the full file name for
        // SfxAdd.
        sfxList.AddRange(choices.Sfx.Select(k => new Choice(k, k.Replace(".m4a", ""))));
        sfxFiles = sfxList;

        n = 0;
        foreach (var raw in (scene["TextOverlayList"] as JsonArray ?? new()).OfType<JsonObject>())
        {
            var i = n++;
            var overlayType = PlanDoc.Str(raw, "OverlayType") ?? "";
            Fx.Add(new LineEdit(() => Do(Op.Of("FxAct", new { SceneId, I = i })))
            {
                // When FindFx finds no entry, the name part is empty but the commas stay.
                Text = $"{overlayType}, {choices.FindFx(overlayType)?.Name}, {MainViewModel.TimeOf(plan.FrameOf(PlanDoc.Num(raw, "StartTime", 0)))}"
            });
        }

        allFx = choices.Fx;
        // The first entry has an empty key, which IsInFxTab treats as "show all". The situation
        // list begins the same way.
        var fxTabList = new List<Choice> { new("", "。") };
        fxTabList.AddRange(choices.FxTabs.Select(k => new Choice(k.Item1, k.Item2)));
        fxTabs = fxTabList;
        var fxSituationList = new List<Choice> { new("", "hoàn cảnh — tuỳ") };
        fxSituationList.AddRange(choices.FxSituations.Select(k => new Choice(k, k)));
        fxSituations = fxSituationList;
        // Restores the remembered tab and situation, or falls back to the "all" entry. The backing
        // fields are set directly, so the change handlers do not run, and RefreshFxShown is called
        // explicitly instead.
        fxTab = FxTabs.FirstOrDefault(k => k.Key == lastFxTab) ?? FxTabs[0];
        fxSituation = FxSituations.FirstOrDefault(k => k.Key == lastFxSituation) ?? FxSituations[0];
        newFxCue = CueChoices.FirstOrDefault();
        RefreshFxShown();
        castNodes = (scene["CastList"] as JsonArray ?? new()).OfType<JsonObject>().ToList();
        // Each key is the member's Character, and the code assumes Character is present.
        actCast = castNodes.Select(k => new Choice(
                PlanDoc.Str(k, "Character")!, "+ " + PlanDoc.Str(k, "Character")))
            .ToList();
        planDoc = plan;
        sceneNode = scene;
        GfxParamsText = scene["Content"]?["extraParam"]?.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            }) ?? string.Empty;
        allActs = choices.Acts;
        actTabs = choices.ActTabs.Select(k => new Choice(k.Item1, k.Item2)).ToList();
        actProps = choices.ActProps.Select(k => new Choice(k, k)).ToList();
        hasCast = castNodes.Count > 0;
        // Falls back to the first tab, and is null only when ActTabs is empty. IsInActTab then
        // shows every act.
        actTab = ActTabs.FirstOrDefault(k => k.Key == lastActTab)
                 ?? ActTabs.FirstOrDefault();
        newActProp = ActProps.FirstOrDefault(k => k.Key == "NO_PROP");
        newCastActCue = CueChoices.FirstOrDefault();
        // The backing field is set, so OnSelectedCastChanged does not fire. RebuildCastActs is
        // called directly and needs castNodes, allActs and planDoc, which are already set by this
        // point.
        selectedCast = ActCast.FirstOrDefault();
        // ready is still false here, so the Presence value picked inside sends no op.
        RebuildCastActs();
        RefreshActsShown();
        hasNewsCard = kind == "NewsPersonTagBasic";
        hasOwnGraphic = kind == "GraphicContent";
        // The path uses backslashes and appends ".png" to the content's ImageInPublicPath.
        ownGraphic = HasOwnGraphic
            ? @"Graphic\Others\" + PlanDoc.Str(content, "ImageInPublicPath") + ".png"
            : "";

        var captureList = new List<Choice>();
        captureList.AddRange(choices.Captures.Select(k => new Choice(k.Id, $"{k.Publisher}  ·  {k.Title}")));
        captures = captureList;
        newsVariants = NewsVariantChoices;
        // These two are set only for news cards. A missing newsVariant falls back to the key of
        // the first NewsVariantChoices entry.
        if (HasNewsCard)
        {
            capture = Captures.FirstOrDefault(k =>
                k.Key == PlanDoc.Str(content, "capture"));
            newsVariant = NewsVariantChoices.FirstOrDefault(k =>
                k.Key == (PlanDoc.Str(content, "newsVariant") ?? AppText.dn()));
        }

        // All three cue pickers start on the first cue, or null when the scene has no cues.
        newSfxCue = newActCue = newMoveCue = CueChoices.FirstOrDefault();
        // Set last, so none of the assignments above sends an op.
        ready = true;
    }

    public string SceneId => sceneId;
    public string Header => header;
    public string Times => times;
    public string Lines => lines;
    public string Side => side;
    public string CurrentAction => currentAction;
    public string BackgroundLabel => Background != null ? "Thay toan canh nen" : "Them toan canh nen";
    public bool HasPictureSlot => hasPictureSlot;
    public bool HasImageSlot => hasImageSlot;
    public bool HasGraphic => hasGraphic;
    public bool HasMascotPicture => hasMascotPicture;
    /// <summary>
    /// When this is false, the cue pickers are null and the add commands do nothing.
    /// </summary>
    public bool HasCues => CueChoices.Count > 0;
    public IReadOnlyList<Choice> CueChoices => cueChoices;
    public IReadOnlyList<Choice> Backgrounds => backgrounds;
    public IReadOnlyList<Choice> Images => images;
    public IReadOnlyList<Choice> Effects => EffectChoices;
    public IReadOnlyList<Choice> Graphics => GraphicChoices;
    public IReadOnlyList<Choice> ActKinds => ActChoices;
    public IReadOnlyList<Choice> MoveKinds => MoveChoices;
    public IReadOnlyList<Choice> SfxFiles => sfxFiles;
    public List<TagEdit> Tags => tags;
    public List<MascotChoice> MascotPictures => mascotPictures;
    public List<LineEdit> Acts => acts;
    public List<LineEdit> Moves => moves;
    public List<CastEdit> Cast => cast;
    public List<SfxEdit> Sfx => sfx;
    public List<LineEdit> Fx => fx;
    public bool HasCast => hasCast;
    public IReadOnlyList<Choice> ActCast => actCast;
    public IReadOnlyList<Choice> ActTabs => actTabs;
    public IReadOnlyList<Choice> ActProps => actProps;
    public IReadOnlyList<Choice> Presences => PresenceChoices;
    public IReadOnlyList<Choice> FxTabs => fxTabs;
    public IReadOnlyList<Choice> FxSituations => fxSituations;
    public bool HasNewsCard => hasNewsCard;
    public bool HasOwnGraphic => hasOwnGraphic;
    public string OwnGraphic => ownGraphic;
    public IReadOnlyList<Choice> Captures => captures;
    public IReadOnlyList<Choice> NewsVariants => newsVariants;

    private void RefreshActsShown() => ActsShown = allActs.Where(IsInActTab).ToList();

    /// <summary>
    /// Rebuilds the selected member's act rows, the list of other members as targets, and the
    /// Presence picker.
    /// </summary>
    private void RebuildCastActs()
    {
        var selectedNode = castNodes.FirstOrDefault(k => PlanDoc.Str(k, "Character") == SelectedCast?.Key);
        // Saves ready and clears it, so the Presence assignment below sends no op. The saved value
        // is restored at the end, which keeps the constructor's false.
        var shownBefore = ready;
        ready = false;
        var rows = new List<LineEdit>();
        var i = 0;
        // With no member selected, or no Acts array, the list of rows is empty.
        foreach (var raw in (selectedNode?["Acts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
        {
            var j = i++;
            // SelectedCast is not null here: a selected cast member is needed for selectedNode to be
            // found and for this loop to have any rows.
            var castKey = SelectedCast.Key;
            // Matches on Code against the store's acts, while the mascot rows match on Key against
            // ActChoices.
            var name = allActs.FirstOrDefault(k => k.Code == PlanDoc.Str(raw, "ActionName"))?.Name
                       ?? PlanDoc.Str(raw, "ActionName");
            rows.Add(new LineEdit(() => Do(Op.Of("CastAct", new { SceneId, Cast = castKey, I = j })))
            {
                Text = name + "  ·  " + MainViewModel.TimeOf(planDoc.FrameOf(PlanDoc.Num(raw, "StartTime", 0)))
            });
        }

        CastActs = rows;
        // Every other cast member is a target, compared by reference, so two entries with the same
        // Character still count as separate.
        ActTargets = castNodes.Where(k => !ReferenceEquals(k, selectedNode))
            .Select(k => new Choice(PlanDoc.Str(k, "Character")!, "→ " + PlanDoc.Str(k, "Character"))).ToList();
        NewActTarget = null;
        var tag = PlanDoc.Str(selectedNode, "TypeTag");
        // Presence is chosen from two flags. Neither flag gives the first PresenceChoices entry,
        // visible alone the second, movable alone the third, and both the fourth. For example, a
        // "clser-spine" member with a Location gets the fourth.
        var visible = tag == "clser-live2d"
                      || tag == "clser-spine"
                      || tag == "clser-taking"
                      || tag == "clser-react-seat";
        var canMove = (selectedNode?["Location"] != null || selectedNode?["Locations"] != null);
        Presence = PresenceChoices.FirstOrDefault(k => k.Key ==
            (visible && canMove ? AppText.iZ() : visible ? AppText.iP() : canMove ? AppText.iy() : AppText.ix()));
        ready = shownBefore;
    }

    public IReadOnlyList<string> SceneKinds => sceneKinds;
    /// <summary>
    /// Each of these store-backed lists is empty when the main view model has no store.
    /// </summary>
    public IReadOnlyList<GfxKind> GfxKinds => vm.Store?.Choices.GfxKinds ?? [];
    public IReadOnlyList<RealPhoto> RealPhotos => vm.Store?.Choices.RealPhotos ?? [];
    /// <summary>
    /// Filtered again on every read, keeping only claims whose Scene equals this scene's id.
    /// </summary>
    public IReadOnlyList<ClaimRow> SceneClaims =>
        (vm.Store?.Choices.Claims ?? []).Where(IsThisScene).ToList();
    public IReadOnlyList<string> CardVariants => cardVariants;
    public IReadOnlyList<NewsCapture> CardCaptures => vm.Store?.Choices.Captures ?? [];

    /// <summary>
    /// For a news card the variant is shown, and it is empty when missing. Other scenes show
    /// ContentType, or "?" when there is none.
    /// </summary>
    public string SceneKindText =>
        "Thời gian " + (PlanDoc.Str(sceneNode, "sceneKind") ?? "scene")
        + " · " + (PlanDoc.Str(sceneNode["Content"] as JsonObject, "ContentType") == "NewsPersonTagBasic"
            ? PlanDoc.Str(sceneNode["Content"], "newsVariant")
            : PlanDoc.Str(sceneNode["Content"], "ContentType") ?? "?");

    public bool HasCard => sceneNode["NewsCard"] is JsonObject;

    public string CardText => sceneNode["NewsCard"] is JsonObject card
        ? PlanDoc.Str(card, "capture") + " · " + PlanDoc.Str(card, "caption")
        : "(không có thẻ)";

    public bool HasImage =>
        PlanDoc.Str(sceneNode["Content"], "ContentType") == "ImageContent";

    /// <summary>
    /// Prefers ImageCaption. Without it, the text depends on whether a NewCaption node exists.
    /// Non-image scenes get an empty string.
    /// </summary>
    public string PhotoText => sceneNode["Content"] is JsonObject content
        && PlanDoc.Str(content, "ContentType") == "ImageContent"
        ? PlanDoc.Str(content, "ImageCaption") ?? (content["NewCaption"] == null ? "(ảnh của dự án)" : "(nhãn riêng)")
        : "";

    [RelayCommand]
    private void SetSceneKind(string? k)
    {
        if (k != null) Do(Op.Of("SceneKind", new { SceneId, Kind = k }));
    }

    [RelayCommand]
    private void PickGfxKind(GfxKind? k)
    {
        if (k == null) return;
        // DeepClone gives the op its own copy of the example node, because a JsonNode can have
        // only one parent. An empty object is used when there is no example.
        Do(Op.Of("GfxKind", new
        {
            SceneId,
            k.Kieu,
            DeMay = k.ViDu?.DeepClone() ?? new JsonObject()
        }));
    }

    [RelayCommand]
    private void SaveGfxParams()
    {
        try
        {
            // Only a JSON object sends an op; a valid array or plain value is ignored. On a parse
            // error the message is put in front of the text, which leaves it invalid until it is
            // edited.
            if (JsonNode.Parse(GfxParamsText) is JsonObject obj)
                Do(Op.Of("GfxParams", new { SceneId, Params = obj }));
        }
        catch (JsonException)
        {
            GfxParamsText = "khong phai json: " + GfxParamsText;
        }
    }

    [RelayCommand]
    private void SetCardVariant(string? k)
    {
        if (k != null) Do(Op.Of("NewsVariant", new { SceneId, Variant = k }));
    }

    [RelayCommand]
    private void SetCardCapture(NewsCapture? k)
    {
        // Uses the same op name as the variant command; the Capture field tells them apart.
        if (k != null) Do(Op.Of("NewsVariant", new { SceneId, Capture = k.Id }));
    }

    [RelayCommand]
    private void ToggleTranslate()
    {
        // On carries whether the card has a translation node at the moment the command runs.
        Do(Op.Of("NewsTranslate", new
        {
            SceneId,
            On = sceneNode["NewsCard"]?["translation"] != null
        }));
    }

    [RelayCommand]
    private void PickRealPhoto(RealPhoto? k)
    {
        if (k != null) Do(Op.Of("RealPhoto", new { SceneId, Picture = k.Id }));
    }

    [RelayCommand]
    private void TogglePhotoLabel() =>
        Do(Op.Of("RealPhotoText", new
        {
            SceneId,
            Label = sceneNode["Content"]?["hiddenMascotText"] == null
        }));

    [RelayCommand]
    private void PickAct(ActChoice? k)
    {
        // Needs an act, a cast member and a cue, and sends the cue's index as I.
        if (k == null || SelectedCast == null || NewCastActCue == null) return;
        var cueIndex = int.Parse(NewCastActCue.Key);
        var target = NewActTarget?.Key;
        // Only acts whose Prop is "UO_DAO" send a Prop, which defaults to "NO_PROP". A Target is
        // added only when one is picked.
        if (k.Prop == "UO_DAO")
        {
            Do(target == null
                ? Op.Of("CastAct", new { SceneId, Cast = SelectedCast.Key, I = cueIndex, k.Code, Prop = NewActProp?.Key ?? "NO_PROP" })
                : Op.Of("CastAct", new { SceneId, Cast = SelectedCast.Key, I = cueIndex, k.Code, Prop = NewActProp?.Key ?? "NO_PROP", Target = target }));
            return;
        }

        Do(target == null
            ? Op.Of("CastAct", new { SceneId, Cast = SelectedCast.Key, I = cueIndex, k.Code })
            : Op.Of("CastAct", new { SceneId, Cast = SelectedCast.Key, I = cueIndex, k.Code, Target = target }));
    }

    private void RefreshFxShown()
    {
        // Applies the tab filter, then the situation filter, so an entry must pass both.
        FxShown = allFx.Where(IsInFxTab).Where(IsInFxSituation).ToList();
    }

    /// <summary>
    /// Wraps the op in a one-element batch. The result of DoAsync is not awaited here.
    /// </summary>
    public void Do(Op op) => vm.DoAsync([op], AppText.gc(), null);

    [RelayCommand]
    private void PickFx(FxChoice? k)
    {
        if (k == null) return;
        // Effects of kind "ai" are added without a cue. Any other kind needs NewFxCue, and without
        // one nothing is sent.
        if (k.Kind == "ai")
        {
            Do(Op.Of("FxAdd", new { SceneId, k.Code }));
            return;
        }

        if (NewFxCue != null)
        {
            Do(Op.Of("FxAdd", new
            {
                SceneId,
                k.Code,
                Cue = int.Parse(NewFxCue.Key)
            }));
        }
    }

    [RelayCommand]
    private void PickMascot(MascotChoice? k)
    {
        // Picking the pose that is already current sends nothing.
        if (k != null && !k.IsCurrent) Do(Op.Of("Mascot", new { SceneId, File = k.File }));
    }

    public bool HasSideConflict => vm.SideConflict != null;

    /// <summary>
    /// Passes null to the main view model's command.
    /// </summary>
    [RelayCommand]
    private Task DropNearMovesAsync() => vm.ApplySideConflictCommand.ExecuteAsync(null);

    [RelayCommand]
    private void SideLeft() => Do(Op.Of("Side", new { SceneId, Align = "left" }));

    [RelayCommand]
    private void SideRight() => Do(Op.Of("Side", new { SceneId, Align = "right" }));

    [RelayCommand]
    private void AddAct()
    {
        // Moves use the same "MascotAdd" op as acts, with the move's key sent as Act.
        if (NewAct != null && NewActCue != null)
            Do(Op.Of("MascotAdd", new { SceneId, Cue = int.Parse(NewActCue.Key), Act = NewAct.Key }));
    }

    [RelayCommand]
    private void AddMove()
    {
        if (NewMove != null && NewMoveCue != null)
            Do(Op.Of("MascotAdd", new { SceneId, Cue = int.Parse(NewMoveCue.Key), Act = NewMove.Key }));
    }

    [RelayCommand]
    private void AddSfx()
    {
        if (NewSfx != null && NewSfxCue != null)
            Do(Op.Of("SfxAdd", new { SceneId, Cue = int.Parse(NewSfxCue.Key), File = NewSfx.Key }));
    }

    [ObservableProperty]
    private Choice? background;

    [ObservableProperty]
    private Choice? image;

    [ObservableProperty]
    private Choice? effect;

    [ObservableProperty]
    private Choice? graphic;

    [ObservableProperty]
    private Choice? newAct;

    [ObservableProperty]
    private Choice? newActCue;

    [ObservableProperty]
    private Choice? newMove;

    [ObservableProperty]
    private Choice? newMoveCue;

    [ObservableProperty]
    private Choice? newSfx;

    [ObservableProperty]
    private Choice? newSfxCue;

    [ObservableProperty]
    private string gfxParamsText = "";

    /// <summary>
    /// Changing the member reloads its acts and targets and resets Presence, without sending a
    /// presence op.
    /// </summary>
    partial void OnSelectedCastChanged(Choice? value) => RebuildCastActs();

    partial void OnActTabChanged(Choice? value)
    {
        // A null tab is stored as "", which matches no tab key on the next load, so the first tab
        // is used.
        lastActTab = value?.Key ?? "";
        RefreshActsShown();
    }

    partial void OnPresenceChanged(Choice? value)
    {
        // Sends nothing during setup or rebuilds, or when no member is selected. The op name comes
        // from AppText.
        if (ready && value != null && SelectedCast != null)
            Do(Op.Of(AppText.IT(), new { SceneId, Cast = SelectedCast.Key, Presence = value.Key }));
    }

    partial void OnFxTabChanged(Choice? value)
    {
        lastFxTab = value?.Key ?? "";
        RefreshFxShown();
    }

    partial void OnFxSituationChanged(Choice? value)
    {
        lastFxSituation = value?.Key ?? "";
        RefreshFxShown();
    }

    /// <summary>
    /// This handler and the ones below send nothing when the value is cleared to null, and nothing
    /// while ready is false.
    /// </summary>
    partial void OnCaptureChanged(Choice? value)
    {
        if (ready && value != null) Do(Op.Of("NewsVariant", new { SceneId, Capture = value.Key }));
    }

    partial void OnNewsVariantChanged(Choice? value)
    {
        if (ready && value != null) Do(Op.Of("NewsVariant", new { SceneId, Variant = value.Key }));
    }

    partial void OnBackgroundChanged(Choice? value)
    {
        if (ready && value != null) Do(Op.Of("ContentBackground", new { SceneId, Path = value.Key }));
    }

    partial void OnImageChanged(Choice? value)
    {
        if (ready && value != null) Do(Op.Of("ContentImage", new { SceneId, Name = value.Key }));
    }

    partial void OnEffectChanged(Choice? value)
    {
        if (ready && value != null) Do(Op.Of("ContentEffect", new { SceneId, Effect = value.Key }));
    }

    partial void OnGraphicChanged(Choice? value)
    {
        if (ready && value != null) Do(Op.Of("ContentGraphic", new { SceneId, Kind = value.Key }));
    }

    /// <summary>
    /// These static lists supply the keys that the constructor matches against JSON values. An
    /// unmatched value leaves its picker null.
    /// </summary>
    public static readonly IReadOnlyList<Choice> AnchorChoices =
    [
        new(AppText.Iv(), AppText.IW()),
        new(AppText.Iw(), AppText.IX()),
        new(AppText.Ix(), AppText.IY()),
        new(AppText.Iy(), AppText.IZ()),
    ];

    public static readonly IReadOnlyList<Choice> EnterChoices =
    [
        new("clser-live2d", AppText.Iz()),
        new("clser-spine", AppText.iA()),
        new("clser-taking", AppText.ia()),
        new(AppText.GT(), AppText.iB()),
    ];

    public static readonly IReadOnlyList<Choice> ExitChoices =
    [
        new(AppText.ib(), AppText.iC()),
        new(AppText.ic(), AppText.iD()),
        new(AppText.GT(), AppText.id()),
    ];

    public static readonly IReadOnlyList<Choice> EffectChoices =
    [
        new(AppText.iE(), AppText.ie()),
        new(AppText.iF(), AppText.@if()),
        new(AppText.iG(), AppText.ig()),
    ];

    public static readonly IReadOnlyList<Choice> ActChoices =
    [
        new(AppText.iH(), AppText.ih()),
        new(AppText.iI(), AppText.ii()),
        new(AppText.iJ(), AppText.ij()),
        new(AppText.iK(), AppText.ik()),
        new(AppText.iL(), AppText.il()),
        new(AppText.iM(), AppText.im()),
        new(AppText.iN(), AppText.@in()),
        new(AppText.iO(), AppText.io()),
    ];

    public static readonly IReadOnlyList<Choice> MoveChoices =
    [
        new(AppText.iP(), AppText.Iz()),
        new(AppText.ip(), AppText.iQ()),
        new(AppText.iq(), AppText.iR()),
        new(AppText.ir(), AppText.iS()),
        new(AppText.@is(), AppText.iT()),
    ];

    public static readonly IReadOnlyList<Choice> GraphicChoices =
    [
        new(AppText.it(), AppText.iU()),
        new(AppText.hG(), AppText.iu()),
        new(AppText.iV(), AppText.iv()),
    ];

    public static readonly IReadOnlyList<Choice> NewsVariantChoices =
    [
        new(AppText.dn(), AppText.iW()),
        new(AppText.hF(), AppText.iw()),
        new(AppText.he(), AppText.iX()),
    ];

    /// <summary>
    /// These keys must match the four keys that RebuildCastActs chooses from. Otherwise Presence
    /// becomes null and no presence is shown.
    /// </summary>
    public static readonly IReadOnlyList<Choice> PresenceChoices =
    [
        new(AppText.ix(), AppText.iY()),
        new(AppText.iP(), AppText.Iz()),
        new(AppText.iy(), AppText.iC()),
        new(AppText.iZ(), AppText.iz()),
    ];

    /// <summary>
    /// A null tab shows every act.
    /// </summary>
    private bool IsInActTab(ActChoice k) =>
        ActTab == null || k.Tab == ActTab.Key;

    private bool IsThisScene(ClaimRow k) => k.Scene == SceneId;

    /// <summary>
    /// An empty or missing key shows every effect. A situation matches when it appears in the
    /// effect's Situations list.
    /// </summary>
    private bool IsInFxTab(FxChoice k) =>
        string.IsNullOrEmpty(FxTab?.Key) || k.Tab == FxTab.Key;

    private bool IsInFxSituation(FxChoice k) =>
        string.IsNullOrEmpty(FxSituation?.Key) || k.Situations.Contains(FxSituation.Key);
}
