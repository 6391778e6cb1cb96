namespace SelviVan.Store;

/// <summary>
/// A cross-process file lock: an exclusive open of the lock file, retried with a growing,
/// randomised wait until the deadline.
/// </summary>
public sealed class FileLock : IDisposable
{
    private readonly FileStream _stream;

    private FileLock(FileStream stream) => _stream = stream;

    /// <summary>Wait for the lock up to <paramref name="timeout"/>, then fail loudly.</summary>
    public static FileLock Acquire(string path, TimeSpan timeout)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var deadline = DateTime.UtcNow + timeout;
        var wait = 5;
        while (true)
        {
            FileStream s;
            try
            {
                // FileShare.None makes the open itself the lock; it is held until Dispose closes
                // the stream.
                s = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 1, FileOptions.None);
            }
            catch (IOException ex)
            {
                // The deadline is checked only after a failed open, so one attempt is always made
                // even with a zero timeout.
                if (DateTime.UtcNow >= deadline)
                    throw new TimeoutException($"A render is running and has held this for over {timeout.TotalSeconds:0}s — try again ({Path.GetFileName(path)}).", ex);
                // Random wait in [wait, 2·wait) ms spreads out competing processes; wait doubles
                // 5, 10, 20, 40, then stays at 60.
                Thread.Sleep(Random.Shared.Next(wait, wait * 2));
                wait = Math.Min(wait * 2, 60);
                continue;
            }
            return new FileLock(s);
        }
    }

    public void Dispose() => _stream.Dispose();
}
