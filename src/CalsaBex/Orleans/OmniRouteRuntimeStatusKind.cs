/*
 * Defines five runtime status values, from Disabled through Unhealthy.
 */
namespace CalsaBex.Orleans
{
    public enum OmniRouteRuntimeStatusKind
    {
        /// <summary>
        /// Disabled is the zero value, so an unset field reads as Disabled.
        /// </summary>
        Disabled,
        Unmanaged,
        Starting,
        Ready,
        Unhealthy
    }
}
