/*
 * Project aggregate that keeps its name and path beside upper-cased normalized copies. The
 * constructor routes each value through the same Update methods used for later edits, so one rule
 * sets the normalized fields.
 */
using CalsaBex.Models;
using Volo.Abp.Domain.Entities.Auditing;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 项目聚合根：名称与路径在库内唯一，比较时使用其归一化形式。
    /// </summary>
    public class Project : AuditedAggregateRoot<ProjectId>
    {
        public string Name { get; private set; } = string.Empty;

        /// <summary>
        /// Trimmed, upper-cased name; the unique index compares on it.
        /// </summary>
        public string NormalizedName { get; private set; } = string.Empty;

        public string Path { get; private set; } = string.Empty;

        /// <summary>
        /// Full, upper-cased path; the unique index compares on it.
        /// </summary>
        public string NormalizedPath { get; private set; } = string.Empty;

        public string? Description { get; private set; }

        protected Project()
        {
        }

        public Project(ProjectId id, string name, string path, string? description = null)
            : base(id)
        {
            UpdateName(name);
            UpdatePath(path);
            UpdateDescription(description);
        }

        public void UpdateName(string name)
        {
            // Whitespace-only names are rejected before trimming, so the trimmed Name is never
            // empty; "  Alpha " becomes Name "Alpha" and NormalizedName "ALPHA".
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            Name = name.Trim();
            NormalizedName = Name.ToUpperInvariant();
        }

        public void UpdatePath(string path)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(path);
            Path = path;
            // Only the normalized copy is made absolute, and a relative path resolves against the
            // process's current directory; Path keeps the input as given.
            NormalizedPath = System.IO.Path.GetFullPath(path).ToUpperInvariant();
        }

        public void UpdateDescription(string? description)
        {
            Description = description;
        }
    }
}
