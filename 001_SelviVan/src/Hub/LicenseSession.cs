using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Resources;
using SelviVan.Engine;

namespace SelviVan.Hub;

/// <summary>
/// This machine's licence session: the hub's session token, kept in the machine folder, and what the
/// hub last said about the account (<see cref="Info"/>, <see cref="State"/>). Only an envelope the
/// hub sealed gives the session an account; anything else leaves it signed out, and then
/// <see cref="WhyNoRender"/> and <see cref="WhyNoPlan"/> refuse.
/// </summary>
public sealed class LicenseSession
{
    /// <summary>The cached session in the machine folder: the hub's sealed token, opened again on every load.</summary>
    public const string CacheFile = "session.json";
    /// <summary>A refresh this soon after the hub's last answer keeps that answer.</summary>
    static readonly TimeSpan Fresh = TimeSpan.FromMinutes(1);
    /// <summary>How long the last answer holds while the hub cannot be reached.</summary>
    static readonly TimeSpan OfflineGrace = TimeSpan.FromDays(3);
    /// <summary>The key of the site secret in the session data (see <see cref="EngineHost.SetSecret"/>).</summary>
    const string SecretKey = "secret";

    static LicenseSession? _current;
    readonly EngineContext _engine;
    /// <summary>UTC time of the hub's last good answer.</summary>
    DateTime _answeredAt;

    public LicenseSession(EngineContext engine, HubConfig config)
    {
        _engine = engine;
        Client = new HubClient(config, engine.Version);
    }

    public static LicenseSession Current
    {
        get => _current ??= new LicenseSession(EngineContext.Current, HubConfig.Current);
        internal set => _current = value;
    }

    public HubClient Client { get; }
    public LicenseInfo? Info { get; private set; }
    public LicenseState State { get; private set; } = LicenseState.ChuaDangNhap;

    /// <summary>Raised after every change of <see cref="State"/> or <see cref="Info"/>, possibly off the UI thread.</summary>
    public event Action? Changed;

    string CachePath => Path.Combine(_engine.MachineDir, CacheFile);

    static string MachineId =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)))[..32].ToLowerInvariant();

    /// <summary>The time licence dates are judged against.</summary>
    public DateTime Now() => DateTime.UtcNow;

    /// <summary>
    /// Reads the cached session. Without one the session is signed out; one that the hub's key does
    /// not open throws the <see cref="HubException"/> of <see cref="HubClient.Open"/> and is dropped.
    /// </summary>
    public void Load()
    {
        if (!File.Exists(CachePath))
        {
            SignOutHere();
            return;
        }
        var envelope = JsonNode.Parse(File.ReadAllText(CachePath)) as JsonObject ?? new JsonObject();
        try
        {
            Accept(Envelope.TokenOf(envelope), Client.Open(envelope));
            _answeredAt = File.GetLastWriteTimeUtc(CachePath);
        }
        catch (HubException e)
        {
            ApplyHubError(e);
            throw;
        }
    }

    /// <summary>Asks the hub again unless it answered within the last minute.</summary>
    public Task RefreshAsync(CancellationToken ct) =>
        DateTime.UtcNow - _answeredAt < Fresh ? Task.CompletedTask : RefreshNowAsync(ct);

    public Task RefreshNowAsync(CancellationToken ct) => HeartbeatAsync(false, ct);

    /// <summary>
    /// Tells the hub this machine is here and takes its answer. A refusal is not thrown: it changes
    /// the state, and the refusals say why.
    /// </summary>
    public async Task HeartbeatAsync(bool busy, CancellationToken ct)
    {
        if (Client.Token is not { } token) return;
        try
        {
            var (newToken, data) = await Client.HeartbeatAsync(token, MachineId, busy, ct);
            Accept(newToken, data);
            Save(newToken);
        }
        catch (HubException e)
        {
            ApplyHubError(e);
        }
    }

    public Task<LinkStart> StartLinkAsync(CancellationToken ct) =>
        Client.StartLinkAsync(MachineId, Environment.MachineName, ct);

    /// <summary>True once the link is used and the hub's session is taken; false while it still waits.</summary>
    public async Task<bool> CheckLinkAsync(string code, CancellationToken ct)
    {
        (string Token, JsonObject Data)? linked;
        try
        {
            linked = await Client.CheckLinkAsync(code, MachineId, ct);
        }
        catch (HubException e)
        {
            ApplyHubError(e);
            throw;
        }
        if (linked is not { } got) return false;
        Accept(got.Token, got.Data);
        Save(got.Token);
        return true;
    }

    /// <summary>Ends the session at the hub, and here even when the hub cannot be told.</summary>
    public async Task SignOutAsync(CancellationToken ct)
    {
        try
        {
            if (Client.Token is { } token) await Client.SignOutAsync(token, ct);
        }
        finally
        {
            SignOutHere();
            Changed?.Invoke();
        }
    }

    /// <summary>What a hub refusal means for the session.</summary>
    public void ApplyHubError(HubException e)
    {
        if (e.IsOffline)
        {
            // The last answer holds for a while without the hub; after that nothing does.
            if (State is LicenseState.HoatDong or LicenseState.NgoaiTuyen)
                State = DateTime.UtcNow - _answeredAt < OfflineGrace ? LicenseState.NgoaiTuyen : LicenseState.HetNgoaiTuyen;
        }
        else
        {
            switch (e.Action)
            {
                case HubAction.SignIn: SignOutHere(); break;
                case HubAction.TrialOrBuy: State = LicenseState.ChuaCoGoi; break;
                case HubAction.Support: State = LicenseState.BiKhoa; break;
            }
        }
        Changed?.Invoke();
    }

    /// <summary>Why nothing may be rendered now, or null when it may.</summary>
    public string? WhyNoRender() => State switch
    {
        LicenseState.HoatDong or LicenseState.NgoaiTuyen => null,
        LicenseState.ChuaCoGoi or LicenseState.HetHan => HubErrors.Sentence(StringTable.CachedText1327()),
        LicenseState.BiKhoa => HubErrors.Sentence(StringTable.CachedText1334()),
        LicenseState.HetNgoaiTuyen => HubErrors.Sentence(StringTable.CachedText1317()),
        _ => HubErrors.Sentence(StringTable.CachedText1323()),
    };

    /// <summary>
    /// Why no plan may be made now, or null when it may: a plan also needs the hub itself and a
    /// ticket left.
    /// </summary>
    public string? WhyNoPlan() =>
        WhyNoRender()
        ?? (State == LicenseState.NgoaiTuyen ? HubErrors.Sentence(StringTable.CachedText1317())
            : Info is not { VeConLai: > 0 } ? HubErrors.Sentence(StringTable.CachedText1320())
            : null);

    void Accept(string token, JsonObject data)
    {
        Client.Token = token;
        Info = LicenseInfo.From(data);
        State = !Info.CoGoi ? LicenseState.ChuaCoGoi
            : Info.HetHan is { } end && end < Now() ? LicenseState.HetHan
            : LicenseState.HoatDong;
        _answeredAt = DateTime.UtcNow;
        // The site secret comes with the session the hub seals.
        if (data[SecretKey] is JsonValue v && v.TryGetValue<string>(out var secret))
            EngineHost.SetSecret(secret);
        Changed?.Invoke();
    }

    void Save(string token)
    {
        Directory.CreateDirectory(_engine.MachineDir);
        File.WriteAllText(CachePath, new JsonObject { [Envelope.Token] = token }.ToJsonString());
    }

    void SignOutHere()
    {
        Client.Token = null;
        Info = null;
        State = LicenseState.ChuaDangNhap;
        EngineHost.SetSecret(null);
        if (File.Exists(CachePath)) File.Delete(CachePath);
    }
}
