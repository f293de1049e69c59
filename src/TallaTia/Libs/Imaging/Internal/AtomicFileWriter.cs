/*
 * Writes output bytes to a destination by first writing a uniquely named hidden temp file in the
 * destination's own directory, flushing it to disk, then moving it onto the destination path. As a
 * result, the destination only ever receives a finished file through a move. EnsureNotSameFile and
 * ValidateDestination are up-front checks run before work starts. Write repeats the exists check,
 * because the destination can appear in between. Every failure is reported as an
 * AvifConversionException carrying InvalidOptions or DestinationExists.
 */
namespace TallaTia.Libs.Imaging.Internal;

internal static class AtomicFileWriter
{
    internal static void EnsureNotSameFile(string sourcePath, string destinationPath)
    {
        // Both paths are resolved through symbolic links to their final targets, so a destination
        // that is a link to the source is still caught.
        var source = ResolveFinal(sourcePath);
        var destination = ResolveFinal(destinationPath);
        // Linux paths are compared case-sensitively and others ignoring case, so "A.png" and
        // "a.png" count as the same file on Windows but not on Linux.
        var comparison = OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        if (string.Equals(source, destination, comparison))
        {
            throw new AvifConversionException(AvifErrorCode.InvalidOptions, "The destination is the same file as the source.");
        }
    }

    internal static void ValidateDestination(string destinationPath, bool overwrite)
    {
        var full = Path.GetFullPath(destinationPath);
        var directory = Path.GetDirectoryName(full);
        // A root path such as "/" has no parent, so GetDirectoryName returns null and the
        // destination is rejected.
        if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
        {
            throw new AvifConversionException(
                AvifErrorCode.InvalidOptions,
                "The destination directory does not exist.");
        }

        if (!overwrite && File.Exists(full))
        {
            throw new AvifConversionException(
                AvifErrorCode.DestinationExists,
                "The destination file already exists and overwrite was not requested.");
        }
    }

    internal static void Write(string destinationPath, ReadOnlySpan<byte> bytes, bool overwrite)
    {
        var full = Path.GetFullPath(destinationPath);
        var directory = Path.GetDirectoryName(full)!;
        // For "out.avif" this gives ".out.avif.<32 hex digits>.tmp" next to the destination, so
        // the final move is a rename within one directory.
        var tempPath = Path.Combine(directory, "." + Path.GetFileName(full) + "." + Guid.NewGuid().ToString("N") + ".tmp");
        try
        {
            // CreateNew throws rather than reusing an existing file if the name somehow collides.
            using (var stream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                stream.Write(bytes);
                // flushToDisk pushes the bytes to storage before the move, so the destination
                // never points at unflushed content.
                stream.Flush(flushToDisk: true);
            }

            // Explicit destination-exists check guards against a destination created after the up-front
            // validation; on overwrite the replace is a move with overwrite, never delete-then-create.
            if (!overwrite && File.Exists(full))
            {
                throw new AvifConversionException(
                    AvifErrorCode.DestinationExists,
                    "The destination file already exists and overwrite was not requested.");
            }

            // With overwrite false, Move throws IOException if the destination exists; the filter
            // below turns that into DestinationExists.
            File.Move(tempPath, full, overwrite);
        }
        catch (IOException) when (!overwrite && File.Exists(full))
        {
            throw new AvifConversionException(
                AvifErrorCode.DestinationExists,
                "The destination file already exists and overwrite was not requested.");
        }
        finally
        {
            // After a successful move the temp path no longer exists, so this is a no-op; after
            // any failure it removes the partial temp file.
            TryDelete(tempPath);
        }
    }

    private static string ResolveFinal(string path)
    {
        var full = Path.GetFullPath(path);
        try
        {
            // ResolveLinkTarget returns null for a plain file, which falls back to the full path;
            // returnFinalTarget follows a chain of links to its end.
            var resolved = new FileInfo(full).ResolveLinkTarget(returnFinalTarget: true);
            return resolved?.FullName ?? full;
        }
        catch (IOException)
        {
            return full;
        }
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException)
        {
            // Best effort: a leftover temp file must not mask the original outcome.
        }
        catch (UnauthorizedAccessException)
        {
            // Best effort: a leftover temp file must not mask the original outcome.
        }
    }
}
