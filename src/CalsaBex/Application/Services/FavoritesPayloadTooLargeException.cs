namespace CalsaBex.Application.Services;

/// <summary>
/// Raised when a favorite payload exceeds the store's size limit (IFavoritesStore.MaxPayloadBytes).
/// </summary>
public sealed class FavoritesPayloadTooLargeException : Exception
{
    public FavoritesPayloadTooLargeException(long payloadBytes, int maxPayloadBytes)
        : base($"The favorite payload is {payloadBytes} bytes; at most {maxPayloadBytes} bytes are allowed.")
    {
    }
}
