/*
 * Lists why a community gallery operation failed. None is the zero value, so an unset reason
 * equals None.
 */
#pragma warning disable CS8618
#nullable disable

namespace CalsaBex.Application.Services
{
    public enum CommunityGalleryFailureReason
    {
        None,
        InvalidRequest,
        InvalidDocument,
        NotFound,
        Conflict,
        IntegrityFailure,
        ResourceLimit,
        UpstreamUnavailable,
        UpstreamTimeout,
        InstallationFailed
    }

}
