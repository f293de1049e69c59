namespace CalsaBex.DomainServices;

/// <summary>
/// Whether the current user may use the images of a draft owner.
/// </summary>
public enum DraftOwnerAccessState
{
    Allowed,
    NotFound,
    Unauthorized
}
