using App.Patterns;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;

namespace SelviVan.Render;

/// <summary>Xuất video thật bằng FFmpeg trong một tiến trình con, rồi tự kiểm tra (QC) file vừa xuất.</summary>
public sealed class Exporter
{
    // Lớp Exporter chỉ có trách nhiệm xuất video, giữ một công cụ FFmpeg, và chứa một SceneRender.
    private readonly FfmpegTools ffmpeg;
    private readonly SceneRender scenes;

    public Exporter(FfmpegTools tools, string renderDir)
    {
        ffmpeg = tools;
        scenes = new SceneRender(ffmpeg, renderDir);
    }

    // Trả về SceneRender mà Exporter đang giữ.
    public SceneRender Scenes => scenes;

    // ExportAsync là phương thức chính để xuất video: nó chạy build cảnh, nối video, render audio, rồi chạy QC.
    // Nó nhận tham số để xác định store, có phải xuất full hay không, callback để báo tiến độ, và token huỷ.
    // Nó trả về ExportResult, chứa đường dẫn video, thông tin build, thống kê âm thanh, báo cáo QC, và thời gian đã chạy.
    // Mỗi bước trong quá trình này (build cảnh, nối video, render audio, probe, ffmpeg) đều nhận token huỷ để có thể dừng giữa chừng.
    public async Task<ExportResult> ExportAsync(PlanStore store, bool full,
        IProgress<RenderProgress>? progress, CancellationToken ct)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();                 // Bắt đầu đo thời gian chạy để đo tổng thời gian export.
        var plan = store.Load();                                        // Tải plan từ store để có thông tin về video, âm thanh, và cảnh.

        // 1) Build từng cảnh.
        // Bước này gọi scenes.BuildAsync với store, full, progress, và token huỷ; phương thức này sẽ trả về BuildResult chứa đường dẫn video nối.
        var built = await Scenes.BuildAsync(store, full, progress, ct);
        // Progress values 0.98 and 0.99 are reported after scene build and after the move, leaving
        // the last step for QC.
        progress?.Report(new RenderProgress(StringTable.tR(), 0.98));
        var totalFrames = await Scenes.TotalFramesAsync(plan, ct);
        // Voice length is derived from frames, e.g. 2700 frames at 30 fps gives 90.0 s; this same
        // value drives the audio mix length and the duration QC check.
        var voiceSeconds = totalFrames / (double)plan.Fps;                  // Tính thời lượng giọng nói (tính bằng giây) từ tổng số khung hình và fps.

        // 2) Âm thanh, một đường: trộn vào ĐÚNG thời lượng, + đo LUFS.
        var (audio, loud) = await AudioMixer.EnsureAsync(ffmpeg, AudioMixer.Parts(plan, store.PublicDir),
            voiceSeconds, store.Paths.Segments, ct);

        // 3) Xuất ra file bàn giao (ghi ra file tạm rồi chuyển vào, để KHÔNG ghi lên file cũ khi đang dở).
        // Đầu tiên tạo thư mục xuất nếu chưa có.
        // Sau đó chạy FFmpeg để ghép video cảnh với audio, ghi vào file tạm.
        Directory.CreateDirectory(store.Paths.Exports);
        var slug = string.IsNullOrEmpty(plan.Slug) ? StringTable.MS() : plan.Slug;                     // Sử dụng slug từ plan, hoặc tên mặc định nếu không có.
        // The file name includes plan.Rev, so each revision gets its own deliverable instead of
        // overwriting another revision's.
        var outPath = Path.Combine(store.Paths.Exports, $"{slug}{StringTable.tr()}{plan.Rev}{StringTable.ey()}");
        var tmp = CacheFile.PartOf(outPath);                          // Tạo đường dẫn file tạm.

        var (exit, _, errTail) = await FfmpegProcess.RunToEndAsync(ffmpeg.Ffmpeg,
            new ReadOnlyArray<string>(new string[]
            {
                StringTable.Tq(), StringTable.Tm(), StringTable.TR(), StringTable.Tr(),
                StringTable.Tn(), built.Video, StringTable.Tn(), audio,
                StringTable.TO(), StringTable.tS(), StringTable.TO(), StringTable.ts(), StringTable.lV(),
                StringTable.tT(), StringTable.TY(), StringTable.tt(),
                StringTable.tU(), StringTable.tu(), StringTable.tV(), StringTable.tv(), tmp,
            }),
            TimeSpan.FromMinutes(10), ct);

        // A non-zero exit leaves the temp file in place; outPath is not touched, so an earlier
        // export of the same revision survives a failed run.
        if (exit != 0)
            throw new InvalidOperationException(StringTable.tW()
                + FfmpegProcess.Short(errTail, 300));

        // The move happens only after FFmpeg succeeds, so outPath never holds a half-written file;
        // overwrite replaces an earlier export with the same slug and revision.
        File.Move(tmp, outPath, overwrite: true);
        progress?.Report(new RenderProgress(StringTable.tw(), 0.99));

        // 4) Tự kiểm tra (QC) trên file vừa xuất ra.
        var qc = await RunQcAsync(outPath, voiceSeconds, ct);

        return new ExportResult(outPath, built, loud, qc, sw.Elapsed);
    }

    // RunQcAsync chạy các bài kiểm tra vào file đã xuất: probe thời lượng/độ phân giải/fps/codec/audio, đo LUFS, và chạy FFmpeg để dò khung đóng băng.
    // Nhận thêm voiceSeconds để so sánh với thời lượng thực tế của video.
    // Kết quả là QcReport, chứa danh sách mục kiểm tra (pass/fail) và thông báo.
    public async Task<QcReport> RunQcAsync(string file, double voiceSeconds, CancellationToken ct)
    {
        var items = new List<QcItem>();

        // Probe thời lượng/độ phân giải/fps/codec/audio.
        var info = await FfprobeReader.ProbeAsync(ffmpeg.Ffprobe, file, ct);

        // Thời lượng: khớp với giọng nói (±0,1 s).
        items.Add(new QcItem(StringTable.tX(),
            Math.Abs(info.Duration - voiceSeconds) <= 0.1,
            $"{info.Duration.ToString(StringTable.tx())}{StringTable.tY()}{voiceSeconds.ToString(StringTable.tx())}{StringTable.IM()}"));
        // The resolution check passes only for exactly 1920x1080; any other size fails QC even if
        // it is otherwise valid.
        items.Add(new QcItem(StringTable.ty(),
            info.Width == 1920 && info.Height == 1080,
            $"{info.Width}{StringTable.tZ()}{info.Height}"));
        // Frame rate must be within 0.01 of 30, so 29.97 fps fails.
        items.Add(new QcItem(StringTable.tz(),
            Math.Abs(info.Fps - 30.0) < 0.01,
            $"{info.Fps.ToString(StringTable.UA())}{StringTable.Ua()}"));
        // This item fails if the video codec differs or if there is no audio stream at all.
        items.Add(new QcItem(StringTable.UB(),
            info.VideoCodec == StringTable.Fc() && info.HasAudio,
            info.VideoCodec + StringTable.CachedText173()
            + (info.HasAudio ? StringTable.UC() : StringTable.Ub())));

        // Đo LUFS.
        var loud = await AudioMixer.MeasureAsync(ffmpeg.Ffmpeg, file, ct);
        // Integrated loudness must fall within -15 to -13 LUFS inclusive.
        items.Add(new QcItem(StringTable.Uc(), Math.Abs(loud.Integrated - AudioMixer.TargetLufs) <= 1.0,
            loud.Text));
        // True peak must be at or below -0.9; -0.8 fails.
        items.Add(new QcItem(StringTable.UD(), loud.TruePeak <= -0.9,
            $"{loud.TruePeak.ToString(StringTable.CachedText348())}{StringTable.EN()}"));

        // Đóng băng: đếm số dòng báo đóng băng trong log của FFmpeg.
        var (freezeCode, _, freezeOut) = await FfmpegProcess.RunToEndAsync(ffmpeg.Ffmpeg,
            new ReadOnlyArray<string>(new string[]
            {
                StringTable.Tm(), StringTable.TN(), StringTable.Tn(), file,
                StringTable.TO(), StringTable.tS(), StringTable.Ud(), StringTable.UE(),
                StringTable.TQ(), StringTable.Iu(), StringTable.EI(),
            }),
            TimeSpan.FromMinutes(10), ct);
        // Each log line containing the marker counts once, so the count is the number of reported
        // freeze lines, not seconds frozen; the exit code is not checked here.
        var freezes = freezeOut.Split('\n').Count(l => l.Contains(StringTable.tq(), StringComparison.Ordinal));
        items.Add(new QcItem(StringTable.Ue(), freezes == 0,
            freezes == 0 ? StringTable.CachedText251() : $"{freezes}{StringTable.UF()}"));

        // All items are collected even when some fail; QC does not throw on a failed check.
        return new QcReport(file, items);
    }
}
