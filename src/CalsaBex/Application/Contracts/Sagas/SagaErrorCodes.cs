using System.Text.Json;

namespace CalsaBex.Application.Contracts.Sagas;

/// <summary>
/// Stable, translation-ready error codes for the Saga file reader. Clients
/// MUST translate the code via the PCode I18n pipeline rather than displaying
/// the code string to the operator.
/// </summary>
public static class SagaErrorCodes
{
    /// <summary>SagaId is blank or fails the safe-token check.</summary>
    public const string InvalidId = "PCode.Saga.InvalidId";

    /// <summary>The Saga could not be located in any accepted project root.</summary>
    public const string NotFound = "PCode.Saga.NotFound";

    /// <summary>The resolved Saga folder or substrate file escaped the project root.</summary>
    public const string UnsafePath = "PCode.Saga.UnsafePath";

    /// <summary>The substrate file did not look like a valid Markdown document.</summary>
    public const string InvalidData = "PCode.Saga.InvalidData";

    /// <summary>The substrate file exceeded the configured byte cap.</summary>
    public const string TooLarge = "PCode.Saga.TooLarge";

    /// <summary>Unexpected I/O failure while reading the substrate file.</summary>
    public const string ReadFailed = "PCode.Saga.ReadFailed";
}
