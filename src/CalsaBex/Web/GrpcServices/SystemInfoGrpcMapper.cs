/*
 * Builds the protobuf GetSystemInfoResponse from a SystemInfoDto, descending through helpers for
 * deployment details, environment capabilities, document-subject themes, theme access, DLC
 * installation states and purchase guidance. Each helper sets the values it always copies in an
 * object initializer. It copies each nullable DTO value only when that value is present.
 * Protobuf-generated setters reject null for string and message fields, so these guards keep
 * absent values from throwing and leave the response field unset instead of filling it with a
 * default. Collections are copied element by element through Select, which keeps the source order.
 */
using Google.Protobuf.WellKnownTypes;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.HttpApi.GrpcContracts.SystemInfo.V1;

namespace CalsaBex.Web.GrpcServices;

public static class SystemInfoGrpcMapper
{
    public static GetSystemInfoResponse ToResponse(SystemInfoDto source)
    {
        var response = new GetSystemInfoResponse
        {
            IsContainer = source.IsContainer
        };

        if (source.DiscordLink is not null)
        {
            response.DiscordLink = source.DiscordLink;
        }

        if (source.ServerVersion is not null)
        {
            response.ServerVersion = source.ServerVersion;
        }

        if (source.DeploymentInfo is not null)
        {
            response.DeploymentInfo = ToDeploymentInfo(source.DeploymentInfo);
        }

        // The value is sent as the text ToString produces rather than as a number.
        if (source.DefaultExecutorType.HasValue)
        {
            response.DefaultExecutorType = source.DefaultExecutorType.Value.ToString();
        }

        if (source.DefaultDocumentSubjectThemeId is not null)
        {
            response.DefaultDocumentSubjectThemeId = source.DefaultDocumentSubjectThemeId;
        }

        // Themes are appended in the DTO's order; SortOrder is copied as a value but is not used
        // to reorder them here. An empty source list leaves the repeated field empty.
        response.DocumentSubjectThemes.AddRange(source.DocumentSubjectThemes.Select(ToTheme));

        if (source.DocumentSubjectThemeAccess is not null)
        {
            response.DocumentSubjectThemeAccess = ToThemeAccess(source.DocumentSubjectThemeAccess);
        }

        // One DlcInstallationState is added for each DTO entry, in the same order.
        response.DlcInstallationStates.AddRange(source.DlcInstallationStates.Select(ToDlcState));

        if (source.TurboEnginePurchaseGuidance is not null)
        {
            response.TurboEnginePurchaseGuidance = ToTurboEnginePurchaseGuidance(source.TurboEnginePurchaseGuidance);
        }

        return response;
    }

    private static DeploymentInfo ToDeploymentInfo(DeploymentInfoDto source)
    {
        var response = new DeploymentInfo
        {
            DeploymentType = source.DeploymentType,
            IsContainer = source.IsContainer
        };

        // Capabilities sits one level deeper and is omitted entirely when the DTO has none.
        if (source.Capabilities is not null)
        {
            response.Capabilities = ToCapabilities(source.Capabilities);
        }

        return response;
    }

    private static EnvironmentCapabilities ToCapabilities(EnvironmentCapabilitiesDto source)
    {
        var response = new EnvironmentCapabilities
        {
            Platform = source.Platform
        };

        if (source.ContainerMountPath is not null)
        {
            response.ContainerMountPath = source.ContainerMountPath;
        }

        // The `is { } x` pattern reads a nullable bool only when it has a value, so false is still
        // written, while null leaves the field unset.
        if (source.ContainerFirstRunEnabled is { } enabled)
        {
            response.ContainerFirstRunEnabled = enabled;
        }

        if (source.HasWriteAccessToProjectRoot is { } canWrite)
        {
            response.HasWriteAccessToProjectRoot = canWrite;
        }

        if (source.HasGitInstalled is { } hasGit)
        {
            response.HasGitInstalled = hasGit;
        }

        if (source.HasVsCodeInstalled is { } hasVsCode)
        {
            response.HasVsCodeInstalled = hasVsCode;
        }

        if (source.CanLaunchHostPaths is { } canLaunchHostPaths)
        {
            response.CanLaunchHostPaths = canLaunchHostPaths;
        }

        return response;
    }

    private static DocumentSubjectTheme ToTheme(DocumentSubjectThemeDto source)
    {
        // Id, the two text keys and SortOrder are always copied, and PreviewSlotKeys is appended
        // to the repeated field.
        var response = new DocumentSubjectTheme
        {
            Id = source.Id,
            DisplayNameKey = source.DisplayNameKey,
            DescriptionKey = source.DescriptionKey,
            SortOrder = source.SortOrder
        };
        response.PreviewSlotKeys.AddRange(source.PreviewSlotKeys);
        return response;
    }

    private static DocumentSubjectThemeAccess ToThemeAccess(DocumentSubjectThemeAccessDto source)
    {
        var response = new DocumentSubjectThemeAccess
        {
            BaselineThemeId = source.BaselineThemeId,
            ExtendedThemesUnlocked = source.ExtendedThemesUnlocked
        };

        if (source.RequiredDlcId is not null)
        {
            response.RequiredDlcId = source.RequiredDlcId;
        }

        return response;
    }

    private static DlcInstallationState ToDlcState(DlcInstallationStateDto source)
    {
        // These seven state values are always copied. The host-side and override values below are
        // optional, and each is written only when present.
        var response = new DlcInstallationState
        {
            DlcId = source.DlcId,
            DisplayName = source.DisplayName,
            IsInstalled = source.IsInstalled,
            IsEnabled = source.IsEnabled,
            IsVerified = source.IsVerified,
            Status = source.Status,
            LifecycleState = source.LifecycleState
        };

        if (source.IsActive is { } isActive)
        {
            response.IsActive = isActive;
        }

        if (source.FailureReason is not null)
        {
            response.FailureReason = source.FailureReason;
        }

        if (source.HostIsInstalled is { } hostIsInstalled)
        {
            response.HostIsInstalled = hostIsInstalled;
        }

        if (source.HostIsEnabled is { } hostIsEnabled)
        {
            response.HostIsEnabled = hostIsEnabled;
        }

        if (source.HostIsVerified is { } hostIsVerified)
        {
            response.HostIsVerified = hostIsVerified;
        }

        if (source.HostIsActive is { } hostIsActive)
        {
            response.HostIsActive = hostIsActive;
        }

        if (source.HostStatus is not null)
        {
            response.HostStatus = source.HostStatus;
        }

        if (source.HostLifecycleState is not null)
        {
            response.HostLifecycleState = source.HostLifecycleState;
        }

        if (source.HostFailureReason is not null)
        {
            response.HostFailureReason = source.HostFailureReason;
        }

        if (source.DisableOverrideApplied is { } disableOverrideApplied)
        {
            response.DisableOverrideApplied = disableOverrideApplied;
        }

        if (source.OverrideSource is not null)
        {
            response.OverrideSource = source.OverrideSource;
        }

        // Timestamp.FromDateTimeOffset stores the instant as UTC seconds and nanoseconds, so the
        // original offset is not carried to the client.
        if (source.OverrideUpdatedAtUtc is { } overrideUpdatedAtUtc)
        {
            response.OverrideUpdatedAtUtc = Timestamp.FromDateTimeOffset(overrideUpdatedAtUtc);
        }

        return response;
    }

    private static TurboEnginePurchaseGuidance ToTurboEnginePurchaseGuidance(TurboEnginePurchaseGuidanceDto source)
    {
        // Only PurchaseState is always set; StoreUrl is added only when the DTO supplies one.
        var response = new TurboEnginePurchaseGuidance
        {
            PurchaseState = source.PurchaseState
        };

        if (source.StoreUrl is not null)
        {
            response.StoreUrl = source.StoreUrl;
        }

        return response;
    }
}
