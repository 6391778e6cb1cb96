using System.Text.Json.Nodes;
using SelviVan.Plan;
using Resources;
namespace SelviVan.Engine;
/// Hồ sơ giọng đọc của kênh, ghi trong dữ liệu của kênh. Mọi truy cập đi qua đây, thông qua `Channel.Data`.
public sealed class VoiceProfile
{
	/// Khoá JSON trong dữ liệu của kênh.
	public const string Key = "hoSoGiong";
	public const string OwnPromptHeader = "PROMPT RIÊNG CỦA KÊNH (ưu tiên về giọng văn; không được phá định dạng đầu ra, quy tắc nguồn, luật né cờ vàng của phần lõi):";
	public const string ChannelTweaks = "Điều chỉnh riêng của kênh:";
	public const string LearnedHeader = "Giọng học từ kịch bản mẫu của kênh:";

	/// Mã mẫu lấy ở catalog.
	public string Mau { get; set; } = StringTable.CachedText1879();

	/// Sửa tay từng núm — bỏ sót thì lấy ở mẫu.
	public Dictionary<string, string> ThamSo { get; } = [];

	/// Giọng học từ kịch bản dán vào.
	public LearnedVoice? HocGiong { get; set; }

	/// Prompt dán thẳng — bỏ qua mẫu, sửa tay và giọng học.
	public string? PromptRieng { get; set; }

	/// Mặc định bật.
	public bool DungKhuMui { get; set; } = true;

	/// Không null — trả về hồ sơ mặc định khi kênh chưa có.
	public static VoiceProfile Of(Channel channel) => From(channel?.Data[StringTable.CachedText1878()] as JsonObject);

	public static VoiceProfile From(JsonObject? o)
	{
		// An empty profile keeps the property defaults, so a channel with no saved profile gets
		// the catalog template, no tweaks and the setting switched on.
		var profile = new VoiceProfile();
		if (o == null) return profile;
		// A missing template code falls back to the same default used by the property initializer.
		profile.Mau = PlanDoc.Str(o, StringTable.CachedText1452()) ?? StringTable.CachedText1879();
		foreach (var (key, value) in o[StringTable.CachedText1864()] as JsonObject ?? [])
			profile.ThamSo[key] = VoiceCatalog.ValueText(value);
		if (o[StringTable.CachedText1880()] is JsonObject g) profile.HocGiong = new LearnedVoice(PlanDoc.Str(g, StringTable.CachedText1881()) ?? StringTable.CachedText66(), g[StringTable.CachedText1864()] is JsonObject ts ? ts.ToDictionary(c => c.Key, c => VoiceCatalog.ValueText(c.Value)) : [], PlanDoc.Str(g, StringTable.CachedText1821()) ?? StringTable.CachedText66());
		// A blank or whitespace-only custom prompt is stored as null, so Text never takes the
		// own-prompt branch for empty input.
		profile.PromptRieng = string.IsNullOrWhiteSpace(PlanDoc.Str(o, StringTable.CachedText1882())) ? null : PlanDoc.Str(o, StringTable.CachedText1882());
		// Only an explicit JSON false turns this off; a missing key, a non-boolean value or a
		// non-value node all leave it enabled.
		profile.DungKhuMui = o[StringTable.CachedText1883()] is not JsonValue v || !v.TryGetValue<bool>(out var khu) || khu;
		return profile;
	}

	/// Núm kiểu số ghi thẳng số, còn lại ghi chữ.
	static JsonNode Json(VoiceCatalog? catalog, string key, string text) => catalog is { } c && c.Knob(key)?.IsNumber == true && int.TryParse(text, out var n) ? JsonValue.Create(n) : JsonValue.Create(text)!;

	/// Ghi về JSON — núm xếp theo thứ tự của catalog.
	public JsonObject ToJson(VoiceCatalog? catalog)
	{
		var knobs = new JsonObject();
		// Knobs the catalog does not know get index -1 and sort before the known ones; with no
		// catalog every key ties and insertion order is kept.
		foreach (var (key, value) in ThamSo.OrderBy(c => catalog is null ? 0 : catalog.Knobs.ToList().FindIndex(k => k.Key == c.Key)))
		{
			knobs[key] = Json(catalog, key, value)!;
		}
		JsonObject? learned = null;
		if (HocGiong is { } g)
		{
			var gTs = new JsonObject();
			foreach (var (key, value) in g.ThamSo) gTs[key] = Json(catalog, key, value)!;
			learned = new JsonObject { [StringTable.CachedText1881()] = g.MoTaGiong, [StringTable.CachedText1864()] = gTs, [StringTable.CachedText1821()] = g.Ngay };
		}
		return new JsonObject { [StringTable.CachedText1452()] = Mau, [StringTable.CachedText1864()] = knobs, [StringTable.CachedText1880()] = learned, [StringTable.CachedText1882()] = PromptRieng, [StringTable.CachedText1883()] = DungKhuMui };
	}

	public void SaveTo(Channel channel, VoiceCatalog catalog)
	{
		channel.Data[StringTable.CachedText1878()] = ToJson(catalog);
		ChannelStore.Save(channel);
	}

	/// Giá trị trùng với mẫu thì bỏ sửa tay, khác thì ghi sửa tay.
	public void Set(VoiceCatalog catalog, string key, string value)
	{
		// Storing a value equal to the template's is dropped instead of saved, so the tweak list
		// holds only real differences and follows later template changes.
		if (catalog.Template(Mau)?.ThamSo.TryGetValue(key, out var templateValue) == true && templateValue == value) ThamSo.Remove(key);
		else ThamSo[key] = value;
	}

	/// Đổi mẫu = reset mọi núm.
	public void UseTemplate(string ma)
	{
		Mau = ma;
		// Clearing tweaks is required because they were stored as differences from the previous
		// template and would be wrong against the new one.
		ThamSo.Clear();
	}

	/// Học xong là dùng luôn: lấy mẫu gần nhất rồi đè các núm đọc được.
	public void UseLearned(VoiceCatalog catalog, LearnedVoice learned, string nearest)
	{
		HocGiong = learned;
		// An unknown nearest template code keeps the current template, but tweaks are still
		// cleared before the learned knobs are applied.
		UseTemplate(catalog.Templates.Any(c => c.Ma == nearest) ? nearest : Mau);
		foreach (var (key, value) in learned.ThamSo)
			if (catalog.Knob(key) != null) Set(catalog, key, value);
	}

	/// Tham số của mẫu gốc đè bằng sửa tay.
	public Dictionary<string, string> Effective(VoiceCatalog catalog)
	{
		// Copies the template's values so overriding them with tweaks never changes the catalog's
		// own dictionary.
		var ts = new Dictionary<string, string>(catalog.Template(Mau)?.ThamSo ?? new Dictionary<string, string>());
		foreach (var (key, value) in ThamSo) ts[key] = value;
		return ts;
	}

	/// Lời mô tả giọng đọc gộp thành một đoạn.
	public string Text(VoiceCatalog? catalog)
	{
		// A custom prompt replaces everything else: template text, tweaks and learned voice are
		// all ignored.
		if (PromptRieng is { } r) return StringTable.CachedText1884() + r.Trim();
		// Without a catalog only the learned description can be shown, since template text and
		// knob labels come from the catalog.
		if (catalog == null) return HocGiong is { } g ? StringTable.CachedText1885() + g.MoTaGiong : StringTable.CachedText66();
		var buffer = new System.Text.StringBuilder(catalog.Template(Mau)?.VanBan ?? StringTable.CachedText66());
		// Only tweaked knobs are listed, in catalog order, each as label plus the label of its
		// chosen value.
		var edits = catalog.Knobs.Where(c => ThamSo.ContainsKey(c.Key)).Select(c => c.Nhan + StringTable.CachedText171() + c.LabelOf(ThamSo[c.Key])).ToList();
		if (edits.Count > 0) buffer.Append(StringTable.CachedText341()).Append(StringTable.CachedText1886()).Append(' ').Append(string.Join(StringTable.CachedText282(), edits)).Append('.');
		if (HocGiong is { } learned) buffer.Append(StringTable.CachedText341()).Append(StringTable.CachedText1887()).Append('\n').Append(learned.MoTaGiong.Trim());
		return buffer.ToString().Trim();
	}

	/// Biến cho mẫu prompt. Núm trong `AsValue` gửi thẳng giá trị, còn lại gửi nhãn.
	public Dictionary<string, string> Values(VoiceCatalog? catalog, Channel channel)
	{
		var values = new Dictionary<string, string> { [StringTable.CachedText1888()] = Text(catalog) };
		var tab = channel == null ? null : PlanDoc.Str(channel.Data, StringTable.CachedText1889());
		var note = channel == null ? null : PlanDoc.Str(channel.Data, StringTable.CachedText1890());
		if (catalog is not null)
		{
			var effective = Effective(catalog);
			foreach (var knob in catalog.Knobs)
				if (effective.TryGetValue(knob.Key, out var v)) values[StringTable.CachedText1891() + knob.Key] = AsValue.Contains(knob.Key) ? v : knob.LabelOf(v);
			// An empty channel tab falls back to the label of the theme knob's effective value.
			if (string.IsNullOrWhiteSpace(tab) && effective.TryGetValue(StringTable.CachedText1892(), out var theme)) tab = catalog.Knob(StringTable.CachedText1892())?.LabelOf(theme);
			if (string.IsNullOrWhiteSpace(note)) note = catalog.Template(Mau)?.MoTa;
		}
		// Both variables always get a value, using fixed fallback text when neither the channel
		// nor the catalog supplies one.
		values[StringTable.CachedText1893()] = string.IsNullOrWhiteSpace(tab) ? StringTable.CachedText1894() : tab;
		values[StringTable.CachedText1895()] = string.IsNullOrWhiteSpace(note) ? StringTable.CachedText1896() : note;
		return values;
	}

	public static readonly string[] AsValue = [StringTable.CachedText1897(), StringTable.CachedText1898(), StringTable.CachedText1899()];
}
/// Các bước của làn giọng đọc: file của bước nằm ở thư mục tạm của kênh.
public static class VoiceSteps
{
	public const string Learn = "hoc-giong", Try = "viet-thu";
	public static readonly string[] All = [StringTable.CachedText397(), StringTable.CachedText399(), StringTable.CachedText401()];
	public static string TempRoot(Channel c) => Path.Combine(c.Dir, StringTable.CachedText1900());
	public static string Dir(Channel c, string step) => Path.Combine(TempRoot(c), step);
	public static string InputDir(Channel c) => Path.Combine(Dir(c, StringTable.CachedText399()), StringTable.CachedText1901());
	/// <summary>
	/// One step writes a different output file name from the others.
	/// </summary>
	public static string Output(Channel c, string step) => Path.Combine(Dir(c, step), step == StringTable.CachedText399() ? StringTable.CachedText1903() : StringTable.CachedText1902());
	public static string DoneMark(Channel c, string step) => Output(c, step) + StringTable.CachedText1904();
	public static string TopicFile(Channel c) => Path.Combine(Dir(c, StringTable.CachedText401()), StringTable.CachedText1905());

	public static void Reset(Channel c, string step)
	{
		var dir = Dir(c, step);
		// Deleting the whole step folder first means no output or done mark from an earlier run
		// survives the reset.
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		Directory.CreateDirectory(dir);
	}

	/// Đọc giọng học và phần phân tích từ output của bước học.
	public static (LearnedVoice Learned, string Analysis) ReadLearned(Channel c)
	{
		var doc = PlanJson.ParseObject(File.ReadAllText(Output(c, StringTable.CachedText399())));
		// The output must contain a voice description; without it the learned result is rejected
		// instead of being saved empty.
		var name = PlanDoc.Str(doc, StringTable.CachedText1881()) ?? throw new InvalidDataException(StringTable.CachedText1911());
		var ps = doc[StringTable.CachedText1864()] as JsonObject ?? [];
		// The learned date is local time, formatted when the output is read rather than when the
		// step finished.
		return (new LearnedVoice(name, ps.ToDictionary(k => k.Key, k => VoiceCatalog.ValueText(k.Value)), DateTime.Now.ToString(StringTable.CachedText1912())), PlanDoc.Str(doc, StringTable.CachedText1913()));
	}

	public static void Clean(Channel c)
	{
		var root = TempRoot(c);
		if (Directory.Exists(root)) Directory.Delete(root, true);
	}
	/// <summary>
	/// A step counts as done only when both the mark and the output exist, so a stray mark with no
	/// output is not accepted.
	/// </summary>
	public static bool Done(Channel c, string step) => File.Exists(DoneMark(c, step)) && File.Exists(Output(c, step));

	/// Kênh sở hữu file output — không phải output của bước nào thì trả null.
	public static Channel? OwnerOfOutput(string file)
	{
		var full = Path.GetFullPath(file);
		var c = ChannelStore.OfEpisode(Path.GetDirectoryName(full));
		// The path must match an output path exactly, ignoring case; files merely inside a step
		// folder do not count.
		return c == null || !All.Any(s => string.Equals(Output(c, s), full, StringComparison.OrdinalIgnoreCase)) ? null : c;
	}

	/// Biến đường dẫn và lệnh cho prompt của từng bước.
	public static Dictionary<string, string> Commands(Channel c, string step)
	{
		var values = new Dictionary<string, string> { [StringTable.CachedText1906()] = Output(c, step), [StringTable.CachedText1907()] = StringTable.CachedText1908() + Output(c, step) + StringTable.CachedText945() };
		if (step == StringTable.CachedText399()) values[StringTable.CachedText1909()] = InputDir(c);
		// A missing topic file gives empty text rather than an error.
		if (step == StringTable.CachedText401()) values[StringTable.CachedText1910()] = File.Exists(TopicFile(c)) ? File.ReadAllText(TopicFile(c)).Trim() : StringTable.CachedText66();
		return values;
	}
}
