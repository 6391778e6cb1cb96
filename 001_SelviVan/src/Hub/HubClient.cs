/*
 * Wraps an HttpClient for JSON calls to a hub server whose base URL comes from HubConfig. Each
 * call builds its request through CreateRequest, which adds the contract and app version headers
 * and a bearer token when Token is set. Most calls go through SendWithWaitAsync and
 * SendWithRetryAsync. These turn network failures and error statuses into HubException and, when
 * retry is allowed, resend after a body that is not a JSON object, using the waits in RetryWaits.
 * During a wait the static Waiting event reports progress and RetryNow cuts the wait short; that
 * retry source is static, so all instances share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using App.Patterns;
using Resources;
namespace SelviVan.Hub
{
    public sealed class HubClient
    {
        /// <summary>
        /// Sent as a header value on every request, including voice downloads and the price and
        /// version lookups that carry no token.
        /// </summary>
        public const int ContractVersion = 2;

        private readonly HttpClient http;
        private readonly HubConfig config;
        private readonly string appVersion;
        /// <summary>
        /// Set from outside; while it is null, requests go out with no Authorization header.
        /// </summary>
        private string? token;
        public string? Token { get => token; set => token = value; }

        public HubClient(HubConfig config, string appVersion)
        {
            this.config = config;
            this.appVersion = appVersion;
            // One client per instance with a 120-second timeout. A timeout surfaces as
            // TaskCanceledException, which the send methods turn into a network HubException with
            // status 0 unless the caller's token was cancelled.
            http = new() { Timeout = TimeSpan.FromSeconds(120) };
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string path, HttpContent? content = null)
        {
            // Trailing slashes are trimmed from the base URL before the path is appended, so a
            // base ending in slashes and a path starting with one join with a single slash.
            var request = new HttpRequestMessage(method, config.BaseUrl.TrimEnd('/') + path) { Content = content };
            request.Headers.TryAddWithoutValidation("X-IxtaVel", ContractVersion.ToString());
            request.Headers.TryAddWithoutValidation("X-IxtaVel-Version", appVersion);
            if (Token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            return request;
        }

        /// <summary>
        /// Waits before each resend: entry n is used after attempt n fails, so three entries allow
        /// up to four attempts in all. An empty list disables resending.
        /// </summary>
        public static IReadOnlyList<TimeSpan> RetryWaits { get; set; } = new ReadOnlyArray<TimeSpan>(new[]
        { TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(120) });

        public static event Action<HubWait>? Waiting;
        /// <summary>
        /// Holds the linked source of the retry wait now running; DelayRetryAsync sets it and
        /// clears it.
        /// </summary>
        private static CancellationTokenSource? retryCts;
        public static void RetryNow() => retryCts?.Cancel();

        public JsonObject Open(JsonObject envelope)
            => config.Open(envelope) ?? throw new HubException(StringTable.CachedText1325(), StringTable.CachedText1371(), 0);

        public async Task<LinkStart> StartLinkAsync(string machineId, string machineName, CancellationToken ct)
        {
            // Linking calls pass retry false, so an unreadable reply throws at once instead of
            // waiting. Missing numeric fields fall back to 600 and 3.
            var result = await SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2347(), ToJsonContent(new JsonObject { ["machine_id"] = machineId, ["machine_name"] = machineName, [StringTable.CachedText2349()] = appVersion })), ct, false);
            return new LinkStart(result["code"]!.GetValue<string>(), result[StringTable.CachedText792()]!.GetValue<string>(), result[StringTable.CachedText2371()]?.GetValue<int>() ?? 600, result["interval"]?.GetValue<int>() ?? 3);
        }
        public async Task<(string Token, JsonObject Data)?> CheckLinkAsync(string code, string machineId, CancellationToken ct)
        {
            var result = await SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2350(), ToJsonContent(new JsonObject { ["code"] = code, ["machine_id"] = machineId })), ct, false);
            // Returns null when the status field equals that one value; any other status gives the
            // token and the opened payload, and Open throws if the envelope does not open.
            return result[StringTable.CachedText789()]?.GetValue<string>() == StringTable.CachedText2365() ? null : (Envelope.TokenOf(result), Open(result));
        }
        public Task SignOutAsync(string session, CancellationToken ct)
            => SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2352(), ToJsonContent(new JsonObject { ["session"] = session })), ct, false);

        public async Task<VoiceStart> StartVoiceAsync(string text, string slug, CancellationToken ct)
        {
            // Voice calls allow resending, so a reply that is not JSON may be retried after the
            // configured waits. The interval defaults to 5.
            var result = await SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2353(), ToJsonContent(new JsonObject { ["text"] = text, ["slug"] = slug })), ct, true);
            return new(result[StringTable.CachedText2357()]!.GetValue<string>(), result["interval"]?.GetValue<int>() ?? 5);
        }
        public async Task<string?> CheckVoiceAsync(string code, CancellationToken ct)
        {
            var result = await SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2356(), ToJsonContent(new JsonObject { [StringTable.CachedText2357()] = code })), ct, true);
            // Only that one status value gives the url; any other status, or a missing url field,
            // gives null.
            return result[StringTable.CachedText789()]?.GetValue<string>() == StringTable.CachedText155() ? result["url"]?.GetValue<string>() : null;
        }
        public async Task DownloadVoiceAsync(string url, string file, CancellationToken ct)
        {
            // Built here rather than through CreateRequest, so only the contract header and token
            // are added, and it is sent once with no retry.
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.TryAddWithoutValidation("X-IxtaVel", ContractVersion.ToString());
            if (Token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            using var response = await http.SendAsync(request, ct);
            // Checked before the file is created, so a failed download writes nothing; File.Create
            // replaces any existing file.
            if (!response.IsSuccessStatusCode) throw new HubException(StringTable.CachedText1332(), "Không tải được voice.", (int)response.StatusCode);
            await using var stream = File.Create(file);
            await response.Content.CopyToAsync(stream, ct);
        }

        public Task<JsonObject> ReferralAsync(CancellationToken ct)
            => SendWithWaitAsync(() => CreateRequest(HttpMethod.Get, StringTable.CachedText1372()), ct, false);

        public async Task<(string Token, JsonObject Data)> HeartbeatAsync(string session, string machineId, bool busy, CancellationToken ct)
        {
            var result = await SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2358(), ToJsonContent(new JsonObject { ["session"] = session, ["machine_id"] = machineId, ["busy"] = busy })), ct, false);
            return (Envelope.TokenOf(result), Open(result));
        }

        public Task<JsonObject> RoleAsync(string step, string episodeId, CancellationToken ct)
            => SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2360(), ToJsonContent(new JsonObject { ["step"] = step, ["episode_id"] = episodeId })), ct, true);

        public async Task<JsonObject> PlanAsync(byte[] requestJson, CancellationToken ct)
        {
            using var memory = new MemoryStream();
            // leaveOpen keeps the memory stream usable after the gzip stream is disposed, and
            // disposing it first flushes the last compressed block so ToArray sees the whole body.
            await using (var gzip = new GZipStream(memory, CompressionLevel.Fastest, true))
                await gzip.WriteAsync(requestJson, ct);
            // Compressed once; the factory wraps the same bytes in fresh content on each attempt.
            var body = memory.ToArray();
            var result = await SendWithWaitAsync(() => CreateRequest(HttpMethod.Post, StringTable.CachedText2362(), new ByteArrayContent(body) { Headers = { ContentType = new MediaTypeHeaderValue("application/json"), ContentEncoding = { "gzip" } } }), ct, true);
            return Open(result);
        }

        public async Task<string> ReportAsync(string zipFile, string note, CancellationToken ct)
        {
            // The file is read once, so each retry rebuilds the multipart body from the same bytes
            // without reopening the file.
            var bytes = await File.ReadAllBytesAsync(zipFile, ct);
            var result = await SendWithWaitAsync(() =>
            {
                var content = new MultipartFormDataContent();
                var file = new ByteArrayContent(bytes);
                file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                content.Add(file, "file", Path.GetFileName(zipFile));
                content.Add(new StringContent(note, Encoding.UTF8), "note");
                return CreateRequest(HttpMethod.Post, StringTable.CachedText2364(), content);
            }, ct, true);
            // Falls back to a question mark when the reply has no ticket field.
            return result["ticket"]?.GetValue<string>() ?? "?";
        }

        public async Task<string?> PriceJsonAsync(CancellationToken ct)
        {
            using var request = CreateRequest(HttpMethod.Get, StringTable.CachedText2368());
            // Drops any bearer token CreateRequest added, so the lookup goes without credentials
            // but keeps the version headers. These lookups bypass the retry loop.
            request.Headers.Authorization = null;
            try
            {
                using var response = await http.SendAsync(request, ct);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) return await response.Content.ReadAsStringAsync(ct);
                // Status 426 gets its own code and sentence; any other status that is not OK
                // becomes a generic error carrying that status.
                if (response.StatusCode == System.Net.HttpStatusCode.UpgradeRequired) throw new HubException(StringTable.CachedText1319(), HubErrors.Sentence(StringTable.CachedText1319()), 426);
                throw new HubException(StringTable.CachedText1332(), "Không lấy được bảng giá.", (int)response.StatusCode);
            }
            catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
            { throw new HubException(StringTable.CachedText1317(), StringTable.CachedText2370(), 0); }
        }

        public async Task<string?> VersionJsonAsync(CancellationToken ct)
        {
            using var request = CreateRequest(HttpMethod.Get, StringTable.CachedText2382());
            request.Headers.Authorization = null;
            try
            {
                using var response = await http.SendAsync(request, ct);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) return await response.Content.ReadAsStringAsync(ct);
                // 404 returns null instead of throwing.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
                throw new HubException(StringTable.CachedText1332(), StringTable.CachedText2383(), (int)response.StatusCode);
            }
            catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
            { throw new HubException(StringTable.CachedText1317(), StringTable.CachedText2384(), 0); }
        }

        private async Task<JsonObject> SendWithWaitAsync(Func<HttpRequestMessage> requestFactory, CancellationToken ct, bool retry = true)
        { var retried = false; try { return await SendWithRetryAsync(requestFactory, ct, retry, () => { retried = true; }); } finally { if (retried) Waiting?.Invoke(HubWait.Over); } }

        private async Task<JsonObject> SendWithRetryAsync(Func<HttpRequestMessage> requestFactory, CancellationToken ct, bool retry, Action onRetry)
        {
            for (var attempt = 0;; attempt++)
            {
                // A fresh request each attempt, since HttpClient refuses to send the same request
                // message twice.
                using var request = requestFactory();
                HttpResponseMessage? response;
                try { response = await http.SendAsync(request, ct); }
                // bị ngắt socket/timeout TRƯỚC khi nhận HTTP response ⇒ lỗi mạng
                catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
                { throw new HubException(StringTable.CachedText1317(), StringTable.CachedText2373(), 0); }
                using (response)
                {
                    var text = await response.Content.ReadAsStringAsync(ct);
                    JsonObject? json = null;
                    try { json = JsonNode.Parse(text) as JsonObject; } catch (JsonException) { }
                    // Parse failures leave json null. A success with an empty body skips this
                    // branch and reaches the final throw; any other body that is not a JSON
                    // object, under any status, is logged with at most 300 characters and resent
                    // while retry is allowed.
                    if (json == null && !(response.IsSuccessStatusCode && text.Length <= 0))
                    {
                        Serilog.Log.Warning("media-error status={0} method={1} path={2} bodyLen={3} attempt={4} raw={5}",
                            ((int)response.StatusCode).ToString(), request.Method.ToString(), request.RequestUri?.AbsolutePath,
                            (request.Content?.Headers.ContentLength ?? 0).ToString(), (attempt + 1).ToString(),
                            text.Length > 300 ? text.Substring(0, 300) : text);
                        // With three waits, attempts 0, 1 and 2 resend after 30, 60 and 120
                        // seconds; attempt 3 throws with the response status.
                        if (!retry || attempt >= RetryWaits.Count) throw new HubException(StringTable.CachedText1332(), StringTable.CachedText2375(), (int)response.StatusCode);
                        onRetry();
                        await DelayRetryAsync(attempt, ct);
                        continue;
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        // Error replies that parse as JSON are never resent. The code field falls
                        // back to the generic code.
                        var code = json?[StringTable.CachedText2376()]?.GetValue<string>() ?? StringTable.CachedText1332(); DateTime? period;
                        var periodText = json?[StringTable.CachedText1387()]?.GetValue<string>();
                        // The date field is parsed with the invariant culture as UTC; a missing or
                        // unparseable date leaves period null.
                        period = periodText != null && DateTime.TryParse(periodText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed) ? parsed : null;
                        if (code == StringTable.CachedText1332()) Serilog.Log.Warning(StringTable.CachedText2377(), (int)response.StatusCode, request.RequestUri?.AbsolutePath);
                        // This code ignores the server's error text, uses the HubErrors sentence
                        // instead, and its exception carries no date.
                        if (code == StringTable.CachedText1337())
                        {
                            Serilog.Log.Warning(StringTable.CachedText2378(), json?["error"]?.GetValue<string>());
                            throw new HubException(code, HubErrors.Sentence(code), (int)response.StatusCode);
                        }
                        // The server's error text comes first; otherwise the generic code uses a
                        // fixed message and other codes use their HubErrors sentence.
                        throw new HubException(code, json?["error"]?.GetValue<string>() ?? (code == StringTable.CachedText1332() ? StringTable.CachedText2380() : HubErrors.Sentence(code)), (int)response.StatusCode) { ChuKyDen = period };
                    }
                    // Reached only by a success with an empty body, reported with status 0.
                    return json ?? throw new HubException(StringTable.CachedText1332(), StringTable.CachedText2381(), 0);
                }
            }
        }

        private async static Task DelayRetryAsync(int attempt, CancellationToken ct)
        {
            var wait = RetryWaits[attempt];
            // Linked to the caller's token, so either the caller or RetryNow can end the wait.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Waiting gets the one-based attempt number, the number of waits and the local time
            // the wait ends, for example 1 of 3 ending 30 seconds from now.
            try { retryCts = linked; Waiting?.Invoke(new(attempt + 1, RetryWaits.Count, DateTime.Now + wait)); await Task.Delay(wait, linked.Token); }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { } // user bấm ⇒ retry sớm
            finally { retryCts = null; }
        }

        /// <summary>
        /// Serialises the node as UTF-8 JSON with the application/json media type.
        /// </summary>
        private static StringContent ToJsonContent(JsonNode node)
        { return new(node.ToJsonString(), Encoding.UTF8, "application/json"); }
    }
}
