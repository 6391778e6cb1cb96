/*
 * Manages a channel's mascot poses on disk. It covers the pose catalog (poses.json), the PNG files
 * in the poses folder, and the per-pose rig and override JSON under "character". New poses come
 * from the external new-pose.ts tool and are appended to the catalog. Sample mascots are copied
 * from the engine's samples folder. After every change to poses or overrides, gun-rig.ts is re-run
 * with the same start-info setup, and RigGood then reads its result by the pose PNG's SHA-1.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Store;
using Resources;

namespace SelviVan.Engine;

/// <summary>
/// Result of AddAsync: File is the full PNG path, Src is NodeTool.PoseIcon plus the bare file name,
/// Sha1 is the lowercase hex hash of that PNG, RigGood is checked against that hash, and Colors is
/// taken from the "colors" array in the tool's JSON output.
/// </summary>
public sealed record MascotAdded(string File, string Src, string Sha1, bool RigGood,
    IReadOnlyList<string> Colors);

/// <summary>
/// Mascot của kênh: pose, vóc dáng/màu tóc/trang phục.
/// </summary>
public static class ChannelMascot
{
    /// <summary>Ghi chú kèm theo khi kênh dùng mascot mẫu.</summary>
    public const string SampleNote =
        "Mascot mẫu dùng để thử. Nhiều người dùng chung, không nên đăng lên kênh của bạn. Hãy tạo mascot riêng để kênh có nhận diện.";

    /// <summary>
    /// All four paths hang off Channel.MascotDir: the PNGs sit in "poses", the catalog sits beside
    /// that folder, and both rig files sit in the "character" subfolder.
    /// </summary>
    public static string PosesDir(Channel c) => Path.Combine(c.MascotDir, "poses");
    public static string PosesFile(Channel c) => Path.Combine(c.MascotDir, "poses.json");
    public static string OverrideFile(Channel c) => Path.Combine(c.MascotDir, "character", "character.json");
    public static string RigFile(Channel c) => Path.Combine(c.MascotDir, "character", "character.rig.json");

    /// <summary>
    /// Eight fixed pose kinds; AddAsync uses the Key in the output file name and in the catalog
    /// "role", and falls back to the first entry when a key does not match.
    /// </summary>
    public static readonly IReadOnlyList<PoseKind> Kinds =
    [
        new PoseKind("01_chao_tam_biet", "Chào & tạm biệt (đứng)", "idle", "facing front, turning slightly left or right, calm eyes, neutral expression",
            "waving right hand at shoulder height with a clear relaxed lift and natural elbow bend",
            "character outfit unchanged, arms outstretched to each side holding the torch, modest motion accessories unchanged, if the character body has no visible hands leave both hand anchors absent"),
        new PoseKind("02_vui_mung", "Vui mừng (đứng)", "idle", "facing front, body upright with calm eyes and a relaxed posture",
            "weight gently shifted to one side, shoulders level, torso facing forward",
            "character outfit unchanged, arms outstretched to each side holding the torch, modest motion accessories unchanged, if the character body has no visible hands leave both hand anchors absent"),
        new PoseKind("03_buon_mon", "Buồn chán/mỏi mệt (đứng)", "talk", "facing front, body upright with calm eyes and a relaxed posture",
            "waving right hand at shoulder height with a clear relaxed lift and natural elbow bend",
            "character outfit unchanged, arms outstretched to each side holding the torch, modest motion accessories unchanged, if the character body has no visible hands leave both hand anchors absent"),
        new PoseKind("04_doc_sach", "Đọc sách (ngồi)", "sit", "seated on an invisible stool facing front with relaxed legs and hands",
            "holding an open book slightly below chest level with a simple steady grip, minimal wrist bend, head level, elbows close at the side",
            "character outfit unchanged, arms outstretched to each side holding the torch, modest motion accessories unchanged, if the character body has no visible hands leave both hand anchors absent"),
        new PoseKind("05_di_bo", "Đi bộ", "run", "standing upright facing front and naturally engaged in a walking step, relaxed body facing forward",
            "the same outfit, accessories, torch, colors, line style, proportions, and mood as the front facing reference, with walking posture generated and only the line style normalized",
            "character outfit unchanged, arms outstretched to each side holding the torch, modest motion accessories unchanged, if the character body has no visible hands leave both hand anchors absent"),
        new PoseKind("06_chay", "Chạy", "run", "running in place as an anime character facing forward in a clear natural running pose, not standing",
            "keep the same outfit, accessories, torch, colors, line style, proportions, and mood as the front facing reference, with running posture generated and only the line style normalized",
            "character outfit unchanged, arms outstretched to each side holding the torch, modest motion accessories unchanged, if the character body has no visible hands leave both hand anchors absent"),
        new PoseKind("07_thinking", "Suy nghĩ/giải thích (một tay giơ)", "explain", "facing front, body upright with calm eyes and a relaxed posture",
            "waving right hand at shoulder height with a clear relaxed lift and natural elbow bend",
            "same artwork as the approved static reference, original palette kept, only the outfit, hair, and expression kept, keep the other arm natural together with the torch, no resting pose and no crying expression"),
        new PoseKind("08_gia_nhap", "Gia nhập", "explain", "facing front, turning slightly left or right, calm eyes, neutral expression",
            "waving right hand at shoulder height with a clear relaxed lift and natural elbow bend",
            "same artwork as the approved static reference, original palette kept, only the outfit, hair, and expression kept, smooth clean vector outlines, crisp flat shading, no rough sketch strokes, keep the other arm natural together with the torch, no extra accessories, only outfit, hair, and expression kept unchanged, keep body proportions and original palette, keep the face looking forward toward the audience, empty hands except the torch"),
    ];

    /// <summary>Catalog đã lên kênh, theo thứ tự của poses.json.</summary>
    public static JsonArray LoadPoses(Channel c)
    {
        // A missing catalog gives an empty array, and so does a file whose JSON root is not an
        // array, through the "as" cast.
        if (!File.Exists(PosesFile(c))) return new JsonArray();
        return JsonNode.Parse(File.ReadAllText(PosesFile(c))) as JsonArray ?? new JsonArray();
    }

    static string ToRigCode(string? name)
    {
        var code = ChannelStore.CodeOf(name);
        // An empty or null code from CodeOf falls back to FallbackRigCode, so the name prefix is
        // never empty.
        return string.IsNullOrEmpty(code) ? ChannelStore.FallbackRigCode : code;
    }

    /// <summary>
    /// Sinh một pose mới rồi thêm vào catalog.
    /// </summary>
    public static async Task<MascotAdded> AddAsync(EngineContext engine, Channel channel,
        string picture, string kindKey, Action<string>? onLine, CancellationToken ct)
    {
        // An unknown kindKey does not fail; it silently becomes Kinds[0], "01_chao_tam_biet".
        var kind = Kinds.FirstOrDefault(k => k.Key == kindKey) ?? Kinds[0];
        // The Node environment obtained here is reused for both tool runs below.
        var nodeEnv = ChannelRuntime.Ensure(engine, channel);

        var poses = ChannelMascot.PosesDir(channel);
        Directory.CreateDirectory(poses);
        // The file name is built from the picture name passed through ToRigCode plus the kind key.
        // For example, a picture named "abc.jpg" with kind "06_chay" gives "<code>_06_chay.png",
        // where <code> is CodeOf("abc") or FallbackRigCode when that is empty.
        var fileName = ToRigCode(Path.GetFileNameWithoutExtension(picture))
            + "_" + kind.Key + ".png";
        var png = Path.Combine(poses, fileName);

        // new-pose.ts gets the source picture and the target PNG path; its stdout is kept so the
        // last line starting with '{' can be parsed as the pose JSON, and Last throws if no such
        // line exists.
        var stdout = await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(nodeEnv, "new-pose.ts", picture, png),
            onLine, ct);

        // id do lệnh gán được lấy từ output của chính lệnh, không từ KTV file trên đĩa.
        var pose = PlanJson.ParseObject(stdout.Split('\n').Last(l => l.TrimStart().StartsWith('{')));
        // The catalog is reloaded after the tool run, so it reflects the file on disk at this
        // point.
        var catalog = LoadPoses(channel);
        // An entry with the same file name is removed first, so regenerating the same kind for the
        // same picture code replaces it instead of duplicating it; the new entry always lands at
        // the end of the list.
        var old = catalog.OfType<JsonObject>().FirstOrDefault(o => PlanDoc.Str(o, "file") == fileName);
        if (old is not null) catalog.Remove(old);
        // The two "anh_huong_*" fields are always "khong" and "binh_thuong" is always true for
        // added poses; the other descriptive fields come from the PoseKind.
        catalog.Add(new JsonObject {
            ["file"] = fileName,
            ["hanh_vi"] = kind.HanhVi, ["bieu_cam"] = kind.BieuCam, ["tu_the"] = kind.TuThe,
            ["dao_cu"] = kind.DaoCu, ["anh_huong_bo_cuc"] = "khong", ["anh_huong_loi_cuoi_cau"] = "khong",
            ["binh_thuong"] = true, ["role"] = kind.Key,
        });
        // The catalog is written before rigging, so gun-rig.ts sees the new entry.
        SafeFile.WriteAtomic(ChannelMascot.PosesFile(channel), PlanJson.Write(catalog));

        // The rig step runs after the catalog write, and its mode variable comes from
        // XacMinhBridge.PreviousMode for this channel.
        var si = NodeTool.CreateToolStartInfo(nodeEnv, "gun-rig.ts",
            Path.Combine(StringTable.CachedText308(), "mascot", "poses"));
        si.Environment["XAC_MINH_RIG_SO_PLAY"] = XacMinhBridge.PreviousMode(channel);
        await NodeTool.RunAsync(si, onLine, ct);

        // The hash is computed after rigging and is the key RigGood looks up in both rig files.
        var sha1 = ChannelMascot.Sha1Of(png);
        // A missing "colors" array yields an empty list; a null element becomes "front.png", and
        // empty strings are dropped.
        return new MascotAdded(png, NodeTool.PoseIcon + fileName, sha1,
            ChannelMascot.RigGood(channel, sha1),
            (pose["colors"] as JsonArray ?? new JsonArray())
                .Select(c => c?.GetValue<string>() ?? "front.png")
                .Where(c => c.Length > 0)
                .ToList());
    }

    /// <summary>
    /// Gives 40 lowercase hex characters, the same form used as keys under "poses" in the rig and
    /// override files.
    /// </summary>
    public static string Sha1Of(string file) =>
        Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(file))).ToLowerInvariant();

    /// <summary>Pose đã khớp: tọa độ tay hợp lệ và có vũ khí neo tay.</summary>
    public static bool RigGood(Channel channel, string sha1)
    {
        // With no rig file the result is false, even if an override exists for this hash.
        if (!File.Exists(RigFile(channel))) return false;
        var rig = PlanJson.ParseObject(File.ReadAllText(RigFile(channel)))["poses"]?[sha1];
        var ov = File.Exists(OverrideFile(channel))
            ? PlanJson.ParseObject(File.ReadAllText(OverrideFile(channel)))["poses"]?[sha1] : null;
        // The override is checked per key: if it has "tay" but no "sung", then "sung" still comes
        // from the rig file.
        var hands = ov?["tay"] ?? rig?["tay"];
        var gun = ov?["sung"] ?? rig?["sung"];
        // Passes only when "tay" is an array of at least two items and "sung" is a JSON object;
        // any other shape counts as not rigged.
        return hands is JsonArray h && h.Count >= 2 && gun is JsonObject;
    }

    /// <summary>Ghi đè rule theo từng pose, rồi sinh lại.</summary>
    public static async Task SaveOverrideAsync(EngineContext engine, Channel channel,
        string sha1, JsonObject fields, CancellationToken ct)
    {
        var nodeEnv = ChannelRuntime.Ensure(engine, channel);
        var path = ChannelMascot.OverrideFile(channel);
        // A first save creates the document with the "_huong_dan" text and an empty "poses"
        // object.
        var doc = File.Exists(path)
            ? PlanJson.ParseObject(File.ReadAllText(path))
            : new JsonObject { ["_huong_dan"] = ReferenceFiles.GangSung, ["poses"] = new JsonObject() };
        // The whole entry for this hash is replaced, not merged; DeepClone keeps the caller's
        // object free of a parent, since a JsonNode can belong to only one parent.
        doc["poses"]![sha1] = fields.DeepClone();
        SafeFile.WriteAtomic(path, PlanJson.Write(doc));

        var si = NodeTool.CreateToolStartInfo(nodeEnv, "gun-rig.ts",
            Path.Combine(StringTable.CachedText308(), "mascot", "poses"));
        si.Environment["XAC_MINH_RIG_SO_PLAY"] = XacMinhBridge.PreviousMode(channel);
        // This re-rig passes no line callback, so tool output is not forwarded.
        await NodeTool.RunAsync(si, null, ct);
    }

    /// <summary>Mascot mẫu cục bộ của bản.</summary>
    public static IReadOnlyList<(string Id, string Ten, string Picture)> Samples(EngineContext engine)
    {
        // Only customer engines see samples; any other engine gets an empty list.
        if (!engine.IsCustomer) return [];
        var dir = Path.Combine(engine.SamplesRoot, "mascot");
        if (!Directory.Exists(dir)) return [];

        var list = new List<(string, string, string)>();
        // Each subfolder that holds a mascot.json becomes one entry. Id is the folder name, Ten
        // falls back to the folder name, and Picture defaults to poses/front.png.
        foreach (var folder in Directory.EnumerateDirectories(dir))
        {
            var def = Path.Combine(folder, "mascot.json");
            if (!File.Exists(def)) continue;
            var j = PlanJson.ParseObject(File.ReadAllText(def));
            list.Add((Path.GetFileName(folder), PlanDoc.Str(j, "ten") ?? Path.GetFileName(folder),
                Path.Combine(folder, "poses", PlanDoc.Str(j, "front") ?? "front.png")));
        }
        return list;
    }

    /// <summary>
    /// True once UseSampleAsync has stored "mau_mascot"; any non-null value counts.
    /// </summary>
    public static bool UsesSample(Channel channel) =>
        PlanDoc.Str(channel.Data, "mau_mascot") != null;

    /// <summary>Nhặt bảng màu đã tinh chỉnh của mascot mẫu vào tông hoạt ảnh, không sinh thêm pose.</summary>
    public static void TakeSampleColors(EngineContext engine, Channel channel, string ma)
    {
        var def = Path.Combine(engine.SamplesRoot, "mascot", ma, "mascot.json");
        if (!File.Exists(def)) return;
        var src = PlanJson.ParseObject(File.ReadAllText(def))["colors"] as JsonArray;
        if (src is null) return;

        // Colors map by position: for example, a source array of two items sets only hair_colour
        // and skin_top, and items after the third are ignored.
        var keys = new[] { "hair_colour", "skin_top", "skin_side" };
        var colors = new JsonObject();
        // Each node is cloned because it still belongs to the parsed source array.
        for (var i = 0; i < Math.Min(keys.Length, src.Count); i++) colors[keys[i]] = src[i]?.DeepClone();
        // The whole "colors" object is replaced, so a key not filled here is dropped.
        channel.Data["colors"] = colors;
        ChannelStore.Save(channel);
    }

    /// <summary>Gắn mascot mẫu cục bộ: chép mọi pose có sẵn vào kênh.</summary>
    public static async Task UseSampleAsync(EngineContext engine, Channel channel, string ma,
        CancellationToken ct)
    {
        var from = Path.Combine(engine.SamplesRoot, "mascot", ma);
        var nodeEnv = ChannelRuntime.Ensure(engine, channel);

        Directory.CreateDirectory(ChannelMascot.PosesDir(channel));
        // Files are copied with overwrite; PNGs already in the channel that are not in the sample
        // stay in place.
        foreach (var f in Directory.EnumerateFiles(Path.Combine(from, "poses")))
            File.Copy(f, Path.Combine(ChannelMascot.PosesDir(channel), Path.GetFileName(f)), true);

        // The catalog and the override file are overwritten outright, so earlier per-pose
        // overrides are lost.
        File.Copy(Path.Combine(from, "poses.json"), ChannelMascot.PosesFile(channel), true);
        Directory.CreateDirectory(Path.Combine(channel.MascotDir, "character"));
        File.Copy(Path.Combine(from, "character.json"), ChannelMascot.OverrideFile(channel), true);

        // The sample id is saved before rigging, so UsesSample is already true if the rig run
        // fails or is cancelled.
        channel.Data["mau_mascot"] = ma;
        ChannelStore.Save(channel);

        var si = NodeTool.CreateToolStartInfo(nodeEnv, "gun-rig.ts",
            Path.Combine(StringTable.CachedText308(), "mascot", "poses"));
        si.Environment["XAC_MINH_RIG_SO_PLAY"] = XacMinhBridge.PreviousMode(channel);
        await NodeTool.RunAsync(si, null, ct);
    }

    public static string? FirstPicture(Channel channel)
    {
        // Only the first catalog object is considered; if it has no "file", the result is null
        // even when later entries have one.
        var first = LoadPoses(channel).OfType<JsonObject>().Select(o => PlanDoc.Str(o, "file")).FirstOrDefault();
        var p = first == null ? null : Path.Combine(ChannelMascot.PosesDir(channel), first);
        // A catalog entry whose PNG is missing from disk also yields null.
        return p != null && File.Exists(p) ? p : null;
    }
}
