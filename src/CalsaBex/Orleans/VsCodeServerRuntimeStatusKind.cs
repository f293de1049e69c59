/*
 * Lists four VS Code server runtime states, implicitly numbered from zero.
 */
namespace CalsaBex.Orleans;

public enum VsCodeServerRuntimeStatusKind
{
    Disabled,
    Missing,
    Configured,
    Invalid
}
