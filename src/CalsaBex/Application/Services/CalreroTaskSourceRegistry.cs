using System.Text.Json;

namespace CalsaBex.Application.Services;

/// <summary>
/// Keeps the user's CalreroTask sources and their display order in <c>hagitask-sources.json</c> in the frontend
/// config directory.
/// </summary>
public sealed class CalreroTaskSourceRegistry : ICalreroTaskSourceRegistry
{
    internal const string FileName = "hagitask-sources.json";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly object _sync = new();

    public CalreroTaskSourceRegistry(ISystemManagedVaultService systemManagedVaultService)
    {
        _systemManagedVaultService = systemManagedVaultService;
    }

    public string RootPath => _systemManagedVaultService.GetFrontendConfigDirectoryPhysicalPath();

    public IReadOnlyList<CalreroTaskSourceRecord> List()
    {
        lock (_sync)
        {
            return Read().Sources;
        }
    }

    public CalreroTaskSourceRecord? Find(string id)
    {
        lock (_sync)
        {
            var sources = Read().Sources;
            return sources.FirstOrDefault(source => string.Equals(source.Id, id, StringComparison.Ordinal))
                ?? (string.IsNullOrWhiteSpace(id) ? null : FindByPathCore(sources, NormalizePath(id)));
        }
    }

    public CalreroTaskSourceRecord? FindByPath(string normalizedPath)
    {
        lock (_sync)
        {
            return FindByPathCore(Read().Sources, normalizedPath);
        }
    }

    public CalreroTaskSourceRecord Save(CalreroTaskSourceRecord record)
    {
        ArgumentNullException.ThrowIfNull(record);
        lock (_sync)
        {
            var document = Read();
            var index = document.Sources.FindIndex(source => string.Equals(source.Id, record.Id, StringComparison.Ordinal));
            if (index < 0)
            {
                document.Sources.Add(record);
                document.Order.Add(record.Id);
            }
            else
            {
                document.Sources[index] = record;
            }

            Write(document);
            return record;
        }
    }

    public void Remove(string id)
    {
        lock (_sync)
        {
            var document = Read();
            document.Sources.RemoveAll(source => string.Equals(source.Id, id, StringComparison.Ordinal));
            document.Order.RemoveAll(entry => string.Equals(entry, id, StringComparison.Ordinal));
            Write(document);
        }
    }

    /// <summary>The stored order, with ids of removed sources dropped and sources missing from it appended.</summary>
    public IReadOnlyList<string> GetSourceOrder()
    {
        lock (_sync)
        {
            var document = Read();
            var ids = document.Sources.Select(source => source.Id).ToList();
            return document.Order.Where(ids.Contains).Distinct(StringComparer.Ordinal)
                .Concat(ids.Where(id => !document.Order.Contains(id)))
                .ToList();
        }
    }

    public void SaveSourceOrder(IReadOnlyList<string> sourceIds)
    {
        ArgumentNullException.ThrowIfNull(sourceIds);
        lock (_sync)
        {
            var document = Read();
            document.Order = sourceIds.ToList();
            Write(document);
        }
    }

    /// <summary>Full path without a trailing separator, so the same folder always compares equal.</summary>
    public static string NormalizePath(string path) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path.Trim()));

    private static CalreroTaskSourceRecord? FindByPathCore(IEnumerable<CalreroTaskSourceRecord> sources, string normalizedPath)
        => sources.FirstOrDefault(source => string.Equals(NormalizePath(source.Path), normalizedPath, StringComparison.Ordinal));

    private Document Read()
    {
        var filePath = Path.Combine(RootPath, FileName);
        if (!File.Exists(filePath))
        {
            return new Document();
        }

        var document = JsonSerializer.Deserialize<Document>(File.ReadAllText(filePath), JsonOptions) ?? new Document();
        document.Sources ??= [];
        document.Order ??= [];
        return document;
    }

    private void Write(Document document)
    {
        Directory.CreateDirectory(RootPath);
        var filePath = Path.Combine(RootPath, FileName);
        var tempPath = $"{filePath}.{Guid.NewGuid():N}.tmp";
        try
        {
            File.WriteAllText(tempPath, JsonSerializer.Serialize(document, JsonOptions));
            File.Move(tempPath, filePath, overwrite: true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
    }

    private sealed class Document
    {
        public List<CalreroTaskSourceRecord> Sources { get; set; } = [];

        public List<string> Order { get; set; } = [];
    }
}
