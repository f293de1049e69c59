/*
 * Holds one executor profile as an audited aggregate whose properties change only through the
 * constructor and the Update and Set methods. Input is normalized the same way on both paths:
 * names are required and trimmed, null CLI and model equipment ids become empty, and blank
 * configuration JSON becomes "{}". No mutator calls EnsureEditable itself, so callers must call it
 * before changing a read-only hero. No method of this class changes the experience fields,
 * IsBuiltIn or IsReadOnly; they keep their constructor or stored values.
 */
using CalsaBex.Models;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;

namespace CalsaBex.DomainServices
{
    /// <summary>
    /// 英雄聚合根：一个执行器配置（CLI、模型、风格装备与灵魂），带有成长进度。
    /// </summary>
    public class Hero : AuditedAggregateRoot<HeroId>
    {
        public string Name { get; private set; } = string.Empty;

        public string? Icon { get; private set; }

        public string? Description { get; private set; }

        public AIProviderType ExecutorType { get; private set; }

        public string CliEquipmentId { get; private set; } = string.Empty;

        public string ModelEquipmentId { get; private set; } = string.Empty;

        public string? StyleEquipmentId { get; private set; }

        public string? Soul { get; private set; }

        public string? SoulPath { get; private set; }

        public string? SoulCatalogId { get; private set; }

        public string? SoulDisplayName { get; private set; }

        public string? SoulStyleType { get; private set; }

        public string? SoulSummary { get; private set; }

        public string? Model { get; private set; }

        public string ConfigurationJson { get; private set; } = "{}";

        public bool IsEnabled { get; private set; }

        public bool IsBuiltIn { get; private set; }

        public bool IsReadOnly { get; private set; }

        public int SortOrder { get; private set; }

        /// <summary>
        /// The built-in hero this one was forked from; null for heroes that are no fork.
        /// </summary>
        public HeroId? SourceHeroId { get; private set; }

        public long TotalExperience { get; private set; }

        /// <summary>
        /// A new hero starts at level 1 while its experience counters start at zero.
        /// </summary>
        public int CurrentLevel { get; private set; } = 1;

        public long CurrentLevelStartExperience { get; private set; }

        public long NextLevelExperience { get; private set; }

        public long LastExperienceGain { get; private set; }

        public DateTime? LastExperienceGainAtUtc { get; private set; }

        /// <summary>
        /// Parameterless constructor for EF Core materialization; it skips the name check, so Name
        /// stays empty until stored values are applied.
        /// </summary>
        protected Hero()
        {
        }

        public Hero(
            HeroId id,
            string name,
            AIProviderType executorType,
            bool isEnabled,
            string cliEquipmentId,
            string modelEquipmentId,
            string? styleEquipmentId,
            string? configurationJson,
            string? icon = null,
            string? description = null,
            string? soul = null,
            string? soulCatalogId = null,
            string? soulDisplayName = null,
            string? soulStyleType = null,
            string? soulSummary = null,
            string? model = null,
            bool isBuiltIn = false,
            bool isReadOnly = false,
            int sortOrder = 0,
            HeroId? sourceHeroId = null,
            string? soulPath = null)
            : base(id)
        {
            // Null throws ArgumentNullException and blank throws ArgumentException; otherwise the
            // name is trimmed, so " Ada " is stored as "Ada".
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            Name = name.Trim();
            ExecutorType = executorType;
            IsEnabled = isEnabled;
            // Null ids become empty strings, so the constructor never stores null here;
            // StyleEquipmentId alone stays nullable.
            CliEquipmentId = cliEquipmentId ?? string.Empty;
            ModelEquipmentId = modelEquipmentId ?? string.Empty;
            StyleEquipmentId = styleEquipmentId;
            // Null or whitespace-only JSON is stored as "{}"; any other text is kept as given,
            // untrimmed and unparsed.
            ConfigurationJson = string.IsNullOrWhiteSpace(configurationJson) ? "{}" : configurationJson;
            Icon = icon;
            Description = description;
            Soul = soul;
            SoulCatalogId = soulCatalogId;
            SoulDisplayName = soulDisplayName;
            SoulStyleType = soulStyleType;
            SoulSummary = soulSummary;
            Model = model;
            IsBuiltIn = isBuiltIn;
            IsReadOnly = isReadOnly;
            SortOrder = sortOrder;
            SourceHeroId = sourceHeroId;
            SoulPath = soulPath;
        }
        /// <summary>
        /// Throws when the hero is read-only, so edits and deletes stop before any change.
        /// </summary>
        public void EnsureEditable()
        {
            if (IsReadOnly)
            {
                throw new BusinessException("PCode.Hero.ReadOnly", $"Hero '{Name}' is read-only and cannot be edited.");
            }
        }

        public void UpdateName(string name)
        {
            // Same rule as the constructor: a blank name throws before Name changes.
            ArgumentException.ThrowIfNullOrWhiteSpace(name);
            Name = name.Trim();
        }

        public void UpdateExecutorType(AIProviderType executorType)
        {
            ExecutorType = executorType;
        }

        /// <summary>
        /// Every argument overwrites its property, so passing null clears it.
        /// </summary>
        public void UpdatePresentation(string? icon, string? description, string? model)
        {
            Icon = icon;
            Description = description;
            Model = model;
        }

        /// <summary>
        /// All six soul fields are replaced together, and null clears a field, so callers must pass
        /// the current value of any field they want to keep.
        /// </summary>
        public void UpdateSoulBinding(
            string? soulCatalogId,
            string? soulDisplayName,
            string? soulStyleType,
            string? soulSummary,
            string? soul,
            string? soulPath)
        {
            SoulCatalogId = soulCatalogId;
            SoulDisplayName = soulDisplayName;
            SoulStyleType = soulStyleType;
            SoulSummary = soulSummary;
            Soul = soul;
            SoulPath = soulPath;
        }

        public void SetEnabled(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public void UpdateEquipment(string cliEquipmentId, string modelEquipmentId, string? styleEquipmentId)
        {
            // Normalized like the constructor: null CLI or model ids become empty, and a null
            // style id clears it.
            CliEquipmentId = cliEquipmentId ?? string.Empty;
            ModelEquipmentId = modelEquipmentId ?? string.Empty;
            StyleEquipmentId = styleEquipmentId;
        }

        public void UpdateConfiguration(string? configurationJson)
        {
            // Same fallback as the constructor, e.g. "  " becomes "{}".
            ConfigurationJson = string.IsNullOrWhiteSpace(configurationJson) ? "{}" : configurationJson;
        }

        public void SetSortOrder(int sortOrder)
        {
            SortOrder = sortOrder;
        }
    }
}
