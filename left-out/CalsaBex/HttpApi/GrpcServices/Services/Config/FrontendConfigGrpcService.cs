/*
 * Serves the frontend configuration over gRPC. Get and Reset each take a FrontendConfigData from
 * _frontendConfigService and wrap it in a reply. Save first turns the request's patch into a
 * FrontendConfigPatch, then saves it and replies with the resulting config. Every reply is built
 * by Map(FrontendConfigData), which calls the overloads for fonts, project icons, project scope
 * and quick actions. The overloads come in pairs, one for each direction, and copy fields one to
 * one, while the patch path also filters, parses and normalizes the incoming strings.
 */
using System.Text.Json;
using global::Grpc.Core;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using CalsaBex.HttpApi.GrpcContracts.Config.V1;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.FrontendConfig;
using CalsaBex.DomainServices.Provider;

namespace CalsaBex.HttpApi.GrpcServices.Services.Config;

public sealed partial class FrontendConfigGrpcService : FrontendConfigGrpc.FrontendConfigGrpcBase
{
    public override Task<FrontendConfigResponse> Get(GetFrontendConfigRequest request, ServerCallContext context)
    {
        // The request and context are not read; only the current config is returned.
        _ = request;
        _ = context;
        FrontendConfigData data = _frontendConfigService.Get();
        FrontendConfigResponse response = new()
        {
            Success = data.Success,
            Data = Map(data),
            Config = Map(data)
        };

        return Task.FromResult(response);
    }

    public override async Task<FrontendConfigResponse> Save(SaveFrontendConfigRequest request, ServerCallContext context)
    {
        // A missing patch becomes an empty FrontendConfigPatch, so Save still runs with every
        // field null.
        FrontendConfigPatch patch = Map(request.Patch);
        // The call's cancellation token is passed through, so a cancelled call can stop the save.
        FrontendConfigData? result = await _frontendConfigService.Save(patch, context.CancellationToken);
        // A null result counts as a failed save: the reply then holds the current config from Get
        // and has Success set to false, so the client always gets a full config back.
        FrontendConfigData data = result ?? _frontendConfigService.Get();

        return new FrontendConfigResponse
        {
            Success = result is not null,
            Data = Map(data),
            Config = Map(data)
        };
    }

    /// <summary>
    /// Works the same way as Get but takes its data from Reset.
    /// </summary>
    public override Task<FrontendConfigResponse> Reset(Empty request, ServerCallContext context)
    {
        _ = request;
        _ = context;
        FrontendConfigData data = _frontendConfigService.Reset();
        FrontendConfigResponse response = new()
        {
            Success = data.Success,
            Data = Map(data),
            Config = Map(data)
        };

        return Task.FromResult(response);
    }

    private static FrontendConfigDto Map(FrontendConfigData data)
    {
        FrontendConfigDto dto = new()
        {
            Theme = data.Theme,
            Language = data.Language,
            ActiveProvider = data.ActiveProvider,
            EmbeddedProviderType = data.EmbeddedProviderType.ToString(),
            EmbeddedModel = data.EmbeddedModel,
            EmbeddedFastModel = data.EmbeddedFastModel,
            MessageDisplayMode = data.MessageDisplayMode,
            FontCustomization = Map(data.FontCustomization),
            ProjectListLayout = data.ProjectListLayout,
            LastUpdated = data.LastUpdated,
            ProjectIconConfig = Map(data.ProjectIconConfig),
            ProjectScope = Map(data.ProjectScope),
            QuickActions = { data.QuickActions.Select(Map) }
        };

        return dto;
    }

    private static FrontendConfigPatch Map(FrontendConfigPatchDto? patch)
    {
        if (patch is null)
        {
            return new FrontendConfigPatch();
        }

        // A field is set only when the request supplies a value; otherwise it stays null. Nested
        // objects are carried only when they are present in the request.
        return new FrontendConfigPatch
        {
            Theme = HasValue(patch.Theme) ? patch.Theme : null,
            Language = HasValue(patch.Language) ? patch.Language : null,
            ActiveProvider = HasValue(patch.ActiveProvider) ? patch.ActiveProvider : null,
            EmbeddedProviderType = HasValue(patch.EmbeddedProviderType) ? ParseEmbeddedProviderType(patch.EmbeddedProviderType) : null,
            EmbeddedModel = HasValue(patch.EmbeddedModel) ? patch.EmbeddedModel : null,
            EmbeddedFastModel = HasValue(patch.EmbeddedFastModel) ? patch.EmbeddedFastModel : null,
            MessageDisplayMode = HasValue(patch.MessageDisplayMode) ? NormalizeMessageDisplayMode(patch.MessageDisplayMode) : null,
            FontCustomization = patch.FontCustomization is null ? null : Map(patch.FontCustomization),
            ProjectListLayout = HasValue(patch.ProjectListLayout) ? NormalizeProjectListLayout(patch.ProjectListLayout) : null,
            ProjectIconConfig = patch.ProjectIconConfig is null ? null : Map(patch.ProjectIconConfig),
            ProjectScope = patch.ProjectScope is null ? null : Map(patch.ProjectScope),
            QuickActions = ConvertQuickActions(patch.QuickActions)
        };
    }

    /// <summary>
    /// Null passes through as null in both font directions, so a missing font customization stays
    /// missing.
    /// </summary>
    private static FontCustomizationDto? Map(FontCustomizationData? data)
    {
        return data is null
            ? null
            : new FontCustomizationDto
            {
                FontFamily = data.FontFamily,
                FontSize = data.FontSize
            };
    }

    private static FontCustomizationData? Map(FontCustomizationDto? dto)
    {
        return dto is null
            ? null
            : new FontCustomizationData
            {
                FontFamily = dto.FontFamily,
                FontSize = dto.FontSize
            };
    }

    private static FrontendConfigProjectIconConfigDto Map(ProjectIconConfig data)
    {
        FrontendConfigProjectIconConfigDto dto = new()
        {
            DefaultIconMode = data.DefaultIconMode
        };

        // Protobuf map fields are get-only, so entries are copied one by one through the indexer;
        // a repeated key would overwrite the earlier entry.
        foreach ((string projectId, ProjectIconEntry entry) in data.Projects)
        {
            dto.Projects[projectId] = new FrontendConfigProjectIconEntryDto
            {
                IconMode = entry.IconMode,
                ExtractedIconPath = entry.ExtractedIconPath
            };
        }

        return dto;
    }

    private static ProjectIconConfig Map(FrontendConfigProjectIconConfigDto? dto)
    {
        if (dto is null)
        {
            // A missing icon config becomes a default ProjectIconConfig rather than null, unlike
            // the font mapping.
            return new ProjectIconConfig();
        }

        ProjectIconConfig data = new()
        {
            DefaultIconMode = dto.DefaultIconMode
        };

        foreach ((string projectId, FrontendConfigProjectIconEntryDto entry) in dto.Projects)
        {
            data.Projects[projectId] = new ProjectIconEntry
            {
                IconMode = entry.IconMode,
                ExtractedIconPath = entry.ExtractedIconPath
            };
        }

        return data;
    }

    private static FrontendConfigProjectScopeDto Map(ProjectScope data)
    {
        FrontendConfigProjectScopeDto dto = new()
        {
            ScopeMode = data.ScopeMode
        };

        // AddRange is used because the repeated field cannot be assigned.
        dto.SelectedProjectIds.AddRange(data.SelectedProjectIds);
        return dto;
    }

    private static ProjectScope Map(FrontendConfigProjectScopeDto? dto)
    {
        if (dto is null)
        {
            return new ProjectScope();
        }

        return new ProjectScope
        {
            ScopeMode = dto.ScopeMode,
            SelectedProjectIds = dto.SelectedProjectIds.ToList()
        };
    }

    /// <summary>
    /// Returns the canonical enum name as a string. For example, " Codex " is trimmed and
    /// lowercased to "codex" and returns "Codex", "2" returns "ClaudeCode", and an empty or unknown
    /// value such as "gpt" falls back to "ClaudeCode".
    /// </summary>
    private static string ParseEmbeddedProviderType(string? value)
    {
        const string fallback = "ClaudeCode";
        // A null value is treated like an empty one, and blank input returns the fallback.
        string normalized = value?.Trim() ?? string.Empty;
        if (normalized.Length == 0)
        {
            return fallback;
        }

        // Matching ignores case and accepts either the digit or the name for each of the five
        // providers.
        AIProviderType? providerType = normalized.ToLowerInvariant() switch
        {
            "0" or "codebuddy" => AIProviderType.CodeBuddy,
            "1" or "hermes" => AIProviderType.Hermes,
            "2" or "claudecode" => AIProviderType.ClaudeCode,
            "3" or "codex" => AIProviderType.Codex,
            "4" or "copilot" => AIProviderType.Copilot,
            _ => null
        };

        // An unmatched value gives null here and falls back to the same text that the ClaudeCode
        // case yields.
        return providerType?.ToString() ?? fallback;
    }
}
