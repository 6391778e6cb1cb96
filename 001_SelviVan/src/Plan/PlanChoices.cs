/*
 * Builds, once per project, a read-only library of presets that an editor can offer, gathered from
 * JSON metadata files and folder listings under the project's render directory. Load does all the
 * file reading: it resolves the content folder and the project's picture folder, calls the LoadFx,
 * LoadActs, LoadGfxKinds and LoadRealPhotos helpers, and passes every list to the init-only
 * properties of one instance. A missing file or folder gives an empty list or object, not an
 * error. After loading, the instance only answers lookups and filters (FindBackground, FindFx,
 * SameAction, SameCharacter) over the lists already in memory.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Resources;

namespace SelviVan.Plan;

/// <summary>The library of every preset an edit can draw from — parsed from the project's own files,
/// so the editor never invents a name: the background combos the renderer can assemble, the "Picture"
/// tab's extra images, the mascot pictures, the cast pictures, the cast ink, and the sound effects.</summary>
public sealed class PlanChoices
{
    /// <summary>Display names for a background's scene and mood, keyed by the parts of its combo key.</summary>
    private static readonly Dictionary<string, string> s_scenes = new()
    {
        [StringTable.CachedText800()] = StringTable.CachedText801(), [StringTable.CachedText802()] = StringTable.CachedText803(),
        [StringTable.CachedText804()] = StringTable.CachedText805(), [StringTable.CachedText806()] = StringTable.CachedText807(),
        [StringTable.CachedText808()] = StringTable.CachedText809(),
    };

    /// <summary>
    /// Mood display names, looked up by the second part of a background key; like s_scenes, an
    /// unknown part falls back to the raw part itself.
    /// </summary>
    private static readonly Dictionary<string, string> s_moods = new()
    {
        [StringTable.CachedText810()] = StringTable.CachedText811(), [StringTable.CachedText812()] = StringTable.CachedText813(),
        [StringTable.CachedText814()] = StringTable.CachedText815(), [StringTable.CachedText816()] = StringTable.CachedText817(),
        [StringTable.CachedText818()] = StringTable.CachedText819(), [StringTable.CachedText820()] = StringTable.CachedText821(),
        [StringTable.CachedText822()] = StringTable.CachedText823(), [StringTable.CachedText824()] = StringTable.CachedText825(),
        [StringTable.CachedText826()] = StringTable.CachedText827(), [StringTable.CachedText828()] = StringTable.CachedText829(),
        [StringTable.CachedText830()] = StringTable.CachedText831(), [StringTable.CachedText832()] = StringTable.CachedText833(),
        [StringTable.CachedText834()] = StringTable.CachedText835(), [StringTable.CachedText836()] = StringTable.CachedText837(),
        [StringTable.CachedText838()] = StringTable.CachedText839(), [StringTable.CachedText840()] = StringTable.CachedText841(),
    };

    /// <summary>
    /// Each path helper joins the same prefix, the current Slug and a per-kind segment with the
    /// file name by plain concatenation, so no separators are added or normalised here.
    /// </summary>
    public string ImagePath(string file) => StringTable.CachedText750() + Slug + StringTable.CachedText751() + file;
    public string MascotPath(string file) => StringTable.CachedText750() + Slug + StringTable.CachedText752() + file;
    public string CastPath(string file) => StringTable.CachedText750() + Slug + StringTable.CachedText753() + file;

    /// <summary>
    /// The content folder under the render directory that Load was given; sound-effect paths are
    /// stored relative to it.
    /// </summary>
    public required string PublicDir { get; init; }
    public required string Slug { get; init; }
    /// <summary>
    /// Only combos whose background image exists on disk, in the order the metadata object lists
    /// them.
    /// </summary>
    public required IReadOnlyList<CodeBackground> Backgrounds { get; init; }
    /// <summary>
    /// File names only, without folder, sorted case-insensitively, with names starting with '_'
    /// left out.
    /// </summary>
    public required IReadOnlyList<string> Images { get; init; }
    /// <summary>Mascot pictures, keyed by file; the picker reads `HanhVi` to share an action with the current screen.</summary>
    public required IReadOnlyDictionary<string, MascotPicture> Mascots { get; init; }
    /// <summary>
    /// The keys of CastInk, sorted case-insensitively; SameCharacter filters this list and keeps
    /// its order.
    /// </summary>
    public required IReadOnlyList<string> CastPictures { get; init; }
    /// <summary>
    /// Every .ogg file under the sound-effect folder and its subfolders, as a '/'-separated path
    /// relative to PublicDir.
    /// </summary>
    public required IReadOnlyList<string> Sfx { get; init; }
    /// <summary>
    /// The parsed rigs.json object from the content folder, or an empty object when that file is
    /// absent.
    /// </summary>
    public required JsonObject Rigs { get; init; }
    /// <summary>
    /// The whole cast metadata object, one entry per cast picture file.
    /// </summary>
    public required JsonObject CastInk { get; init; }
    /// <summary>The overlay / filter / animation screens' library.</summary>
    public IReadOnlyList<FxChoice> Fx { get; init; } = Array.Empty<FxChoice>();
    /// <summary>
    /// Only the tabs that hold at least one entry of Fx, in the order the file lists them.
    /// </summary>
    public IReadOnlyList<(string Tab, string Label)> FxTabs { get; init; } = Array.Empty<(string, string)>();
    /// <summary>Every string any FX screen may use as its situation key — union of each entry's list.</summary>
    public IReadOnlyList<string> FxSituations { get; init; } = Array.Empty<string>();
    /// <summary>The news-capture picker's pool, one per project.</summary>
    public IReadOnlyList<NewsCapture> Captures { get; init; } = Array.Empty<NewsCapture>();
    /// <summary>The electronic-device kinds; empty when the project has none.</summary>
    public IReadOnlyList<GfxKind> GfxKinds { get; init; } = Array.Empty<GfxKind>();
    /// <summary>The photo shelf — the project's PhotoMetaList.json.</summary>
    public IReadOnlyList<RealPhoto> RealPhotos { get; init; } = Array.Empty<RealPhoto>();
    /// <summary>The 支持證明 documents — the project's claim list.</summary>
    public IReadOnlyList<ClaimRow> Claims { get; init; } = Array.Empty<ClaimRow>();
    /// <summary>
    /// The action library from LoadActs; unlike FxTabs, ActTabs is not filtered against the actions
    /// it holds.
    /// </summary>
    public IReadOnlyList<ActChoice> Acts { get; init; } = Array.Empty<ActChoice>();
    public IReadOnlyList<(string Tab, string Label)> ActTabs { get; init; } = Array.Empty<(string, string)>();
    public IReadOnlyList<string> ActProps { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Returns the first background whose Key equals the argument exactly (ordinal,
    /// case-sensitive), or null when none matches.
    /// </summary>
    public CodeBackground? FindBackground(string key) => Backgrounds.FirstOrDefault(b => b.Key == key);
    /// <summary>
    /// Same first-match, case-sensitive lookup as FindBackground, over Fx by Code; null when no
    /// effect has that code.
    /// </summary>
    public FxChoice? FindFx(string code) => Fx.FirstOrDefault(f => f.Code == code);

    /// <summary>Read the project's own files into the picker's library; <paramref name="renderDir"/> holds the project's content folder.</summary>
    public static PlanChoices Load(string renderDir, string slug)
    {
        // Every content path below, and the rel helper's base, hang off this folder.
        var publicDir = Path.Combine(renderDir, "content");
        // Turns an absolute file path into a path relative to the content folder, with backslashes
        // replaced by '/', so the stored value looks the same on every OS.
        string rel(string p) => Path.GetRelativePath(publicDir, p).Replace('\\', '/');

        // the background combos the renderer can assemble
        string infoPath = Path.GetFullPath(Path.Combine(renderDir, StringTable.CachedText189(), StringTable.CachedText699(), StringTable.CachedText754()));
        // Falls back to a second metadata file name when the first is absent; if neither exists,
        // background stays null and is replaced by an empty object below.
        if (!File.Exists(infoPath))
            infoPath = Path.GetFullPath(Path.Combine(renderDir, StringTable.CachedText189(), StringTable.CachedText699(), StringTable.CachedText755()));
        // Walks a fixed chain of nested keys; a missing key or a non-object at any step yields
        // null rather than throwing.
        var background = !File.Exists(infoPath) ? null
            : PlanJson.ParseObject(File.ReadAllText(infoPath))["UI"]?[StringTable.CachedText757()]?["INFO"]?["INFORMATION"] as JsonObject;
        background ??= new JsonObject();
        var backdrops = new List<CodeBackground>();
        foreach (var kv in background)
        {
            // Only object-valued entries whose key holds a '/' become backgrounds; other entries
            // are skipped silently.
            if (kv.Value is not JsonObject v || !kv.Key.Contains('/')) continue;
            // Only the first two parts are used, so a key such as "a/b/c" is treated like "a/b".
            var parts = kv.Key.Split('/');
            // For key "a/b" the check looks for a background image named "a_b" plus a fixed
            // extension; a combo with no such file never reaches the picker.
            if (!File.Exists(Path.Combine(publicDir, StringTable.CachedText757(), "Backgrounds", parts[0] + "_" + parts[1] + StringTable.CachedText761()))) continue;   // skip combos without an image
            // Display name is scene name, '?', mood name, each falling back to its raw key part
            // when not in the tables.
            var name = (s_scenes.GetValueOrDefault(parts[0], parts[0]) + "?" + s_moods.GetValueOrDefault(parts[1], parts[1]));
            // Missing PositionX or PositionY values default to 0.
            backdrops.Add(new CodeBackground(parts[0], parts[1], name, PlanDoc.Num(v, "PositionX", 0), PlanDoc.Num(v, "PositionY", 0)));
        }

        // the "Picture" tab's extra images (files starting with '_' are skipped)
        string pictureDir = Path.Combine(publicDir, StringTable.CachedText764(), slug);
        // Extra images live in a subfolder of the project's picture folder; a missing folder gives
        // an empty list.
        string imageDir = Path.Combine(pictureDir, StringTable.CachedText765());
        var images = Directory.Exists(imageDir)
            ? Directory.EnumerateFiles(imageDir).Select(Path.GetFileName).Where(f => f is not null && !f.StartsWith('_')!)
                       .Select(f => f!).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList()
            : new List<string>();

        // the mascot pictures + their metadata
        var mascots = new Dictionary<string, MascotPicture>(StringComparer.OrdinalIgnoreCase);
        // Mascot metadata is an object keyed by picture file; later keys overwrite earlier ones
        // that differ only in case, since the dictionary ignores case.
        string mascotMeta = Path.Combine(pictureDir, "Mascots", "_Metadata.json");
        // The mirror flag is false only when the entry's "ImageName" is a JSON boolean false;
        // absent, non-value or non-boolean entries give true.
        if (File.Exists(mascotMeta))
            foreach (var (file, md) in PlanJson.ParseObject(File.ReadAllText(mascotMeta)))
                mascots[file] = new MascotPicture(file, PlanDoc.Str(md, StringTable.CachedText768()), PlanDoc.Str(md, "Bgm"), md?["ImageName"] is not JsonValue v || !v.TryGetValue<bool>(out bool mirrorable) || mirrorable, PlanDoc.Str(md, "HanhVi"));

        // the cast pictures, keyed in the cast metadata
        var castMeta = Path.Combine(pictureDir, "GRAPHIC_CODE", "_Metadata.json");
        // The cast metadata object is kept whole as CastInk, and its keys double as the list of
        // cast pictures.
        JsonObject castInk = File.Exists(castMeta) ? PlanJson.ParseObject(File.ReadAllText(castMeta)) : new JsonObject();
        var castPictures = castInk.Select(kv => kv.Key).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        // A missing sound folder gives an empty list; when present, the search is recursive.
        var sfxDir = Path.Combine(publicDir, StringTable.CachedText773(), "SoundFX");
        var sfx = Directory.Exists(sfxDir)
            ? Directory.EnumerateFiles(sfxDir, "*.ogg", SearchOption.AllDirectories).Select(f => rel(f))
                       .OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList()
            : new List<string>();

        // Only the path is fixed here; the file is read while the instance is built below.
        var rigsFile = Path.Combine(publicDir, "rigs.json");

        // the overlay / filter / animation library, the action library, the device kinds and the photo shelf
        var (fx, fxTabs, fxSituations) = LoadFx(publicDir);
        // Each helper returns empty collections when its own file is missing, so one absent
        // library does not stop the others from loading.
        var (acts, actTabs, actProps) = LoadActs(publicDir);
        var gfxKinds = LoadGfxKinds(publicDir);
        // The picture folder is passed so photo and claim files are read from this project only.
        var (realPhotos, claims) = LoadRealPhotos(publicDir, pictureDir, slug);

        // this project's news captures
        string newsDir = Path.Combine(pictureDir, StringTable.CachedText776());
        // Every JSON file in the news folder except one fixed name becomes a capture; its Id is
        // the file name without extension, a missing title falls back to that Id, and captures are
        // ordered by Id with ordinal comparison.
        var captures = Directory.Exists(newsDir)
            ? Directory.EnumerateFiles(newsDir, "*.json").Where(f => Path.GetFileName(f) != StringTable.CachedText2182())
                       .Select(f => (Id: Path.GetFileNameWithoutExtension(f), Doc: PlanJson.ParseObject(File.ReadAllText(f))))
                       .Select(x => new NewsCapture(x.Id, PlanDoc.Str(x.Doc, StringTable.CachedText791()) ?? x.Id, PlanDoc.Str(x.Doc, StringTable.CachedText1028()) ?? StringTable.CachedText66()))
                       .OrderBy(c => c.Id, StringComparer.Ordinal).ToList()
            : new List<NewsCapture>();

        // All collections are fully built before this point; the instance only reads them
        // afterwards.
        return new PlanChoices
        {
            PublicDir = publicDir, Slug = slug, Backgrounds = backdrops, Images = images, Mascots = mascots,
            CastPictures = castPictures, Sfx = sfx,
            Rigs = File.Exists(rigsFile) ? PlanJson.ParseObject(File.ReadAllText(rigsFile)) : new JsonObject(),
            CastInk = castInk,
            Fx = fx, FxTabs = fxTabs, FxSituations = fxSituations,
            Captures = captures,
            GfxKinds = gfxKinds, RealPhotos = realPhotos, Claims = claims,
            Acts = acts, ActTabs = actTabs, ActProps = actProps,
        };
    }

    /// <summary>The Commercial TV's electronic-device library — each kind's key, title, descriptions, photography list, icon and atmosphere.</summary>
    private static List<GfxKind> LoadGfxKinds(string publicDir)
    {
        // A missing device file gives an empty list; a present file with no "ELECTRONIC_DEVICE"
        // array is treated the same.
        string path = Path.Combine(publicDir, StringTable.CachedText778(), StringTable.CachedText779());
        if (!File.Exists(path)) return new List<GfxKind>();
        var doc = PlanJson.ParseObject(File.ReadAllText(path));
        // Only object entries of the array are kept; other node kinds are dropped by OfType.
        var arr = doc["ELECTRONIC_DEVICE"] as JsonArray ?? new JsonArray();
        return arr.OfType<JsonObject>().Select(o =>
        {
            string key = PlanDoc.Str(o, StringTable.CachedText1859())!;
            string? title = PlanDoc.Str(o, StringTable.CachedText2183());
            // The icon file is named after the title when there is one, else after the key;
            // IconPath is null when that file does not exist.
            string iconPath = Path.Combine(publicDir, StringTable.CachedText778(), StringTable.CachedText2184(), (title ?? key) + StringTable.CachedText1716());
            // A missing display name falls back to the key, and both description fields fall back
            // to a shared default string.
            return new GfxKind(key, PlanDoc.Str(o, StringTable.CachedText1378()) ?? key,
                (PlanDoc.Str(o, StringTable.CachedText2185()) ?? StringTable.CachedText66()), (PlanDoc.Str(o, StringTable.CachedText2186()) ?? StringTable.CachedText66()),
                (o["Photography"] as JsonArray ?? new JsonArray()).Select(n => n!.GetValue<string>()).ToList(), File.Exists(iconPath) ? iconPath : null,
                o["PhotoAtmosphere"] as JsonObject, title);
        }).ToList();
    }

    /// <summary>The photo shelf (PhotoMetaList.json in the project's picture folder) and the claim documents.</summary>
    private static (List<RealPhoto> Photos, List<ClaimRow> Claims) LoadRealPhotos(string publicDir, string pictureDir, string slug)
    {
        // Photos come from PhotoMetaList.json in the picture folder's NEWS subfolder; a missing
        // file leaves the list empty.
        var photos = new List<RealPhoto>();
        string metaPath = Path.Combine(pictureDir, "NEWS", "PhotoMetaList.json");
        if (File.Exists(metaPath))
        {
            var arr = PlanJson.ParseObject(File.ReadAllText(metaPath))[StringTable.CachedText781()] as JsonArray ?? new JsonArray();
            foreach (var o in arr.OfType<JsonObject>())
            {
                // The picture name feeds three things: the fallback display name, the
                // project-relative path built in the same shape as ImagePath, and the local file
                // checked on disk.
                string name = PlanDoc.Str(o, "PictureName") ?? StringTable.CachedText66();
                string src = Path.Combine(pictureDir, "NEWS", name);
                // The last argument is the local file path only when that file exists, else null.
                photos.Add(new RealPhoto(PlanDoc.Str(o, StringTable.CachedText322()) ?? name, StringTable.CachedText750() + slug + StringTable.CachedText783() + name,
                    PlanDoc.Str(o, StringTable.CachedText784()) ?? StringTable.CachedText66(), PlanDoc.Str(o, "Subtitle") ?? StringTable.CachedText66(),
                    PlanDoc.Str(o, StringTable.CachedText786()) ?? StringTable.CachedText66(), PlanDoc.Str(o, StringTable.CachedText787()),
                    File.Exists(src) ? src : null));
            }
        }
        var claims = new List<ClaimRow>();
        // Claims are read from a file in the picture folder whose top level is parsed as an array;
        // any other top-level shape gives no claims.
        string claimPath = Path.Combine(pictureDir, StringTable.CachedText218());
        if (File.Exists(claimPath))
        {
            // Parsed with JsonNode.Parse directly, because this document's root is an array rather
            // than an object.
            var arr = JsonNode.Parse(File.ReadAllText(claimPath)) as JsonArray ?? new JsonArray();
            foreach (var o in arr.OfType<JsonObject>())
            {
                // Only the first object inside "Content" supplies the claim's text and photo; when
                // Content is absent or holds no object, both are null.
                var first = (o["Content"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault();
                // The type label falls back to a fixed label when the entry has none.
                claims.Add(new ClaimRow(PlanDoc.Str(o, StringTable.CachedText322()) ?? StringTable.CachedText66(),
                    PlanDoc.Str(o, StringTable.CachedText787()) ?? StringTable.CachedText66(),
                    PlanDoc.Str(o, "date") ?? StringTable.CachedText66(), PlanDoc.Str(o, StringTable.CachedText789()) ?? "支持證明",
                    PlanDoc.Str(first, StringTable.CachedText791()),
                    PlanDoc.Str(first, "Photo"),
                    PlanDoc.Str(o, "Footer")));
            }
        }
        return (photos, claims);
    }

    /// <summary>The action screens' library — the actions, their tabs and the props they may use.</summary>
    private static (List<ActChoice> Acts, List<(string Tab, string Label)> Tabs, List<string> Props) LoadActs(string publicDir)
    {
        // Actions, their tabs and their props all come from one file; a missing file yields three
        // empty lists.
        string path = Path.Combine(publicDir, StringTable.CachedText778(), StringTable.CachedText794());
        if (!File.Exists(path)) return (new List<ActChoice>(), new List<(string Tab, string Label)>(), new List<string>());
        var doc = PlanJson.ParseObject(File.ReadAllText(path));
        var acts = (doc[StringTable.CachedText795()] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(o =>
        {
            // The action code names its icon file as well as identifying it; a missing display
            // name falls back to the code.
            string code = PlanDoc.Str(o, StringTable.CachedText1171())!;
            string iconPath = Path.Combine(publicDir, StringTable.CachedText778(), StringTable.CachedText795(), code + StringTable.CachedText1716());
            return new ActChoice(code, PlanDoc.Str(o, StringTable.CachedText2188()) ?? code,
                PlanDoc.Str(o, StringTable.CachedText2189()) ?? StringTable.CachedText66(), PlanDoc.Str(o, StringTable.CachedText2190()) ?? StringTable.CachedText66(),
                PlanDoc.Str(o, StringTable.CachedText1155()), File.Exists(iconPath) ? iconPath : null);
        }).ToList();
        // Each tab is a JSON array whose first element is the tab key and second the label;
        // elements after the second are ignored.
        var tabs = (doc[StringTable.CachedText796()] as JsonArray ?? new JsonArray()).OfType<JsonArray>()
            .Select(a => (Tab: a[0]!.GetValue<string>(), Label: a[1]!.GetValue<string>())).ToList();
        // Props are the array's items read as strings, in file order.
        var props = (doc[StringTable.CachedText797()] as JsonArray ?? new JsonArray()).Select(n => n!.GetValue<string>()).ToList();
        return (acts, tabs, props);
    }

    /// <summary>The overlay / filter / animation screens' library — the effects, the tabs that hold at least one of them, and every situation key.</summary>
    private static (List<FxChoice> Fx, List<(string Tab, string Label)> Tabs, List<string> Situations) LoadFx(string publicDir)
    {
        // Effects, tabs and situation keys all come from one file; a missing file yields three
        // empty lists.
        string path = Path.Combine(publicDir, StringTable.CachedText778(), StringTable.CachedText798());
        if (!File.Exists(path)) return (new List<FxChoice>(), new List<(string Tab, string Label)>(), new List<string>());
        var doc = PlanJson.ParseObject(File.ReadAllText(path));
        var choices = (doc[StringTable.CachedText799()] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(o =>
        {
            string code = PlanDoc.Str(o, StringTable.CachedText1171())!;
            // IconPath is set only when an icon named after the code exists in the effects' icon
            // folder.
            string iconPath = Path.Combine(publicDir, StringTable.CachedText778(), StringTable.CachedText2191(), code + StringTable.CachedText1716());
            return new FxChoice(code, PlanDoc.Str(o, StringTable.CachedText2189()) ?? StringTable.CachedText66(),
                PlanDoc.Str(o, StringTable.CachedText2188()) ?? code,
                PlanDoc.Str(o, StringTable.CachedText2192()) ?? StringTable.CachedText66(),
                PlanDoc.Str(o, StringTable.CachedText989()) ?? StringTable.CachedText66(),
                PlanDoc.Str(o, StringTable.CachedText975()) ?? StringTable.CachedText66(),
                (o[StringTable.CachedText2193()] as JsonArray ?? new JsonArray()).Select(n => n!.GetValue<string>()).ToList(),
                File.Exists(iconPath) ? iconPath : null);
        }).ToList();
        // A tab listed in the file is kept only if some effect's Tab equals its key, so for
        // effects on tabs "a" and "b", a listed tab "c" is dropped.
        var tabs = (doc[StringTable.CachedText796()] as JsonArray ?? new JsonArray()).OfType<JsonArray>()
            .Select(a => (Tab: a[0]!.GetValue<string>(), Label: a[1]!.GetValue<string>()))
            .Where(t => choices.Any(f => f.Tab == t.Tab)).ToList();
        // Duplicates across effects are merged, then sorted with the current culture's rules, so
        // the order can differ between machines with different cultures.
        var situations = choices.SelectMany(f => f.Situations).Distinct()
            .OrderBy(s => s, StringComparer.CurrentCulture).ToList();
        return (choices, tabs, situations);
    }

    /// <summary>
    /// Lists mascot pictures for the picker: files with a fixed prefix are excluded (ignoring
    /// case), and when currentFile is known and has a HanhVi, only pictures with exactly that
    /// HanhVi remain; otherwise every remaining picture is returned, sorted by file ignoring case.
    /// </summary>
    public IReadOnlyList<MascotPicture> SameAction(string? currentFile)
    {
        // The lookup ignores case because Mascots was built with a case-insensitive comparer; an
        // unknown file gives null and disables the action filter.
        var current = currentFile is null ? null : Mascots.GetValueOrDefault(currentFile);
        return Mascots.Values
               .Where(m => !m.File.StartsWith(StringTable.CachedText985(), StringComparison.OrdinalIgnoreCase))
               .Where(m => current?.HanhVi is null || m.HanhVi == current.HanhVi)
               .OrderBy(m => m.File, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Keeps cast pictures whose name starts with a fixed prefix followed by castId, ignoring case;
    /// this is a plain prefix test, so for castId "1" a picture for id "12" also matches, and the
    /// sorted order of CastPictures is kept.
    /// </summary>
    public IReadOnlyList<string> SameCharacter(string castId) => CastPictures.Where(f => f.StartsWith(StringTable.CachedText1962() + castId, StringComparison.OrdinalIgnoreCase)).ToList();
}
