namespace SelviVan.Media;

// Cache side files are written to <name>.part.<ext> and then renamed into place on a
// successful write. A failed or interrupted download leaves an empty or partial .part
// file behind: `File.Exists` sees it, the next run treats the cache entry as warm, and
// ffmpeg then fails with "empty segment/file". `EnsureAsync` centralises the pattern:
// download to <final>.part.<ext>, validate non-empty, move into place. Failures propagate
// to the caller.

public static class CacheFile
{
    // Search-pattern tail after a name prefix: takes in the finals, their side files and the
    // `.part` siblings PartOf names.
    public const string PartGlob = ".*";

    // Sibling path that `EnsureAsync` downloads to before moving it into place.
    public static string PartOf(string final) => Path.Combine(Path.GetDirectoryName(final) ?? "", Path.GetFileNameWithoutExtension(final) + ".part" + Path.GetExtension(final));

    // Returns true when the download succeeded and the file was moved to `final`.
    // Returns false when `final` already existed. Throws on any download / validation
    // failure; the partial file at the download path (`.part`) is cleaned up.
    public static async Task<bool> EnsureAsync(string final, Func<string, Task> write)
    {
        // An existing final file is never re-validated, so only the move below may create it; a
        // zero-length final would count as warm forever.
        if (File.Exists(final)) return false;

        var part = PartOf(final);

        try
        {
            // Cleanup a `.part` left by a previous failed attempt before we start.
            if (File.Exists(part))
                File.Delete(part);

            // The callback must write to the path it is given, not to final; anything written
            // elsewhere fails the check below.
            await write(part);

            // A missing part counts as empty, so a callback that silently wrote nothing still
            // throws.
            if (!File.Exists(part) || new FileInfo(part).Length == 0)
                throw new IOException($"Downloaded {Path.GetFileName(final)} but the file is empty.");

            // Overwrite: if another writer got there first, the last writer wins.
            File.Move(part, final, overwrite: true);
            return true;
        }
        finally
        {
            // Always try to remove the `.part` file after EnsureAsync exits, whether
            // the write/validation threw or the Move completed. Best-effort: a
            // Move that already succeeded has renamed `.part` away, so Exists is
            // false and we no-op.
            if (File.Exists(part))
            {
                // Only IOException is swallowed here; an access-denied error from Delete escapes
                // the finally and replaces the original exception.
                try { File.Delete(part); } catch (IOException) { }
            }
        }
    }
}
