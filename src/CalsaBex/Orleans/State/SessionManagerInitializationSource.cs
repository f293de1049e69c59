namespace CalsaBex.Orleans.State;

/// <summary>
/// Explains why initialization reached its current mixed state. Blank databases
/// are expected and therefore are not failures.
/// </summary>
internal static class SessionManagerInitializationSource
{
    /// <summary>
    /// A blank database is an expected starting point and is not a failure.
    /// </summary>
    internal const string Empty = "empty";
    internal const string Database = "database";
    internal const string GrainState = "grain-state";
    /// <summary>
    /// Combined value for when both the database and grain state are present.
    /// </summary>
    internal const string DatabaseAndGrainState = "database-and-grain-state";
}
