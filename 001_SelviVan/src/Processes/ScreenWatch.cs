using System.Text;

namespace SelviVan.Processes;

/// <summary>
/// Watches a console's output stream for pauses and holds the on-screen question
/// claude is blocked on.
/// <para>
/// Feed it every output chunk; a pause longer than <see cref="Gap"/> starts a new
/// screen, and once output has gone quiet the visible text is checked for a question,
/// and the ask is announced.
/// </para>
/// </summary>
public sealed class ScreenWatch
{
  /// <summary>How much quiet output separates one screen from the next.</summary>
  public static readonly TimeSpan Gap = TimeSpan.FromSeconds(1);

  /// <summary>How long a screen must hold still before it is checked for a question.</summary>
  public static readonly TimeSpan QuietMenu = TimeSpan.FromSeconds(1.2);

  /// <summary>How long output must stay quiet before a description is announced.</summary>
  public static readonly TimeSpan QuietIdle = TimeSpan.FromSeconds(25);

  /// <summary>How much text to keep to search for a question.</summary>
  private const int WindowChars = 40_000;

  /// <summary>How much of the kept text a question is recognised in.</summary>
  private const int WindowSmall = 8_000;

  private readonly StringBuilder _window = new();
  private readonly object _lock = new();
  private readonly Func<DateTime> _now;

  private DateTime _lastAt;
  private int _seq;
  private int _checked = -1;
  private string? _description;

  public ScreenWatch(Func<DateTime>? now = null)
  {
    _now = now ?? (() => DateTime.Now);
    _lastAt = _now();
  }

  /// <summary>The question claude is stopped on, if any.</summary>
  public AskScreen? Current { get; private set; }

  /// <summary>How many questions the watcher has announced.</summary>
  public int Count { get; private set; }

  public event Action<AskScreen>? Asked;

  /// <summary>Record more console output.</summary>
  public void Feed(string text)
  {
    lock (_lock)
    {
      DateTime now = _now();
      if (now - _lastAt > Gap)
      {
        // A pause ends one screen; start collecting the next.
        _window.Clear();
        _seq++;
      }

      _window.Append(text);
      if (_window.Length > WindowChars)
      {
        // Trimming to half the limit at once avoids shifting the buffer on every chunk once it is
        // full.
        _window.Remove(0, _window.Length - WindowChars / 2);
      }

      _lastAt = now;
    }
  }

  /// <summary>Forget the current question.</summary>
  public void Clear() => Current = null;

  /// <summary>Check the output for a question, and announce a held description once output has gone quiet.</summary>
  /// <param name="appWaits">Whether the app is waiting, which holds back announcing a description.</param>
  public void Check(bool appWaits = false)
  {
    string window;
    int seq;
    DateTime last;
    lock (_lock)
    {
      seq = _seq;
      last = _lastAt;
      // Only the tail is read, since a question sits on the most recently drawn part of the
      // screen.
      window = _window.Length > WindowSmall ? _window.ToString(_window.Length - WindowSmall, WindowSmall) : _window.ToString();
    }

    TimeSpan quiet = _now() - last;

    // A screen that has held still is checked once for a question.
    string plain;
    // Each screen is checked once, after it has stayed still for QuietMenu; a new screen changes
    // seq and allows another check.
    if (quiet >= QuietMenu && seq != _checked)
    {
      _checked = seq;
      plain = ClaudeAsks.Plain(window);
      AskScreen? screen = ClaudeAsks.Detect(plain);
      // Plain text from a screen without a question is kept so it can be announced later if output
      // stays idle.
      _description = screen == null ? plain : null;
      if (screen != null)
      {
        Announce(screen);
      }
      else if (Current is { } current && current.Id != AskScreen.CompactingId)
      {
        // The question has left the screen; only the compaction notice is kept.
        Current = null;
      }
    }

    // An idle screen is announced from the text that accompanied it, once the
    // page has stayed quiet long enough and the app is not waiting.
    if (Current == null && (plain = _description) != null && quiet >= QuietIdle && !appWaits)
    {
      _description = null;
      AskScreen? screen = ClaudeAsks.Idle(plain);
      if (screen != null)
      {
        Announce(screen);
      }
    }
  }

  private void Announce(AskScreen ask)
  {
    // Seeing the same question again does not fire Asked or raise Count twice.
    if (Current?.Id == ask.Id)
    {
      return;
    }

    Current = ask;
    Count++;
    Asked?.Invoke(ask);
  }
}
