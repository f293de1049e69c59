/*
 * Clears a grain's persisted state, then runs the optional in-memory reset, then requests
 * deactivation, in that order.
 */
namespace CalsaBex.Orleans;

internal static class GrainResetHelper
{
    public static async Task ClearAndDeactivateAsync<TState>(
        IPersistentState<TState> state,
        Action? resetInMemory,
        Action deactivateOnIdle)
    {
        ArgumentNullException.ThrowIfNull(state);
        ArgumentNullException.ThrowIfNull(deactivateOnIdle);

        await state.ClearStateAsync();
        resetInMemory?.Invoke();
        deactivateOnIdle();
    }
}
