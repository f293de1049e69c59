/*
 * Error codes for the project design site index, all under PCode.Project.DesignSite: two reject
 * bad input (slug, preview theme), one marks an unavailable entry, and three describe an upstream
 * timeout, invalid payload, or failure.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class ProjectDesignSiteIndexErrorCodes
{
    public const string InvalidSlug = "PCode.Project.DesignSite.InvalidSlug";
    public const string InvalidPreviewTheme = "PCode.Project.DesignSite.InvalidPreviewTheme";
    public const string EntryUnavailable = "PCode.Project.DesignSite.EntryUnavailable";
    public const string UpstreamTimeout = "PCode.Project.DesignSite.UpstreamTimeout";
    public const string InvalidPayload = "PCode.Project.DesignSite.InvalidPayload";
    public const string UpstreamFailure = "PCode.Project.DesignSite.UpstreamFailure";
}
