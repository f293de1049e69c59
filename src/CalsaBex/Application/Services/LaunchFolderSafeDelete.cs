namespace CalsaBex.Application.Services;

/// <summary>
/// Deletes a staged launch folder. Its entries may be links (symbolic links or junctions) to the
/// user's own skill folders, so a link is removed as a link and never followed into its target.
/// </summary>
internal static class LaunchFolderSafeDelete
{
    public static void DeleteTree(string path)
    {
        var directory = new DirectoryInfo(path);
        if (!directory.Exists)
        {
            return;
        }

        if (IsLink(directory))
        {
            directory.Delete();
            return;
        }

        foreach (var entry in directory.EnumerateFileSystemInfos())
        {
            if (entry is DirectoryInfo child && !IsLink(child))
            {
                DeleteTree(child.FullName);
            }
            else if (entry is DirectoryInfo link)
            {
                link.Delete();
            }
            else
            {
                entry.Attributes &= ~FileAttributes.ReadOnly;
                entry.Delete();
            }
        }

        directory.Delete();
    }

    private static bool IsLink(FileSystemInfo entry)
        => entry.LinkTarget is not null || entry.Attributes.HasFlag(FileAttributes.ReparsePoint);
}
