/*
 * Immutable snapshot of a code-server's computed status, its error details, offered capabilities
 * and the connection settings that status was derived from.
 */
using CalsaBex.Orleans;

namespace CalsaBex.DomainServices;

public sealed record CodeServerRuntimeDescriptor(
    VsCodeServerRuntimeStatusKind Status,
    string StatusMessage,
    string? ErrorCode,
    string? LastError,
    IReadOnlyList<string> Capabilities,
    string BaseUrl,
    string Host,
    int Port,
    string AuthMode,
    string Source,
    bool SourceLocked,
    bool HasSecret,
    string? SecretSource);
