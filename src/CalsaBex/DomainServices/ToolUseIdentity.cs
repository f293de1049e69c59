/*
 * Immutable value record naming a tool use, its kind, server and parameters.
 */
namespace CalsaBex.DomainServices;

public sealed record ToolUseIdentity(string Name, string RawName, string Kind, string? Server, string? Parameters);
