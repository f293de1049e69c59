/*
 * Picks which managed code editor implementation to run by checking the normalized request against
 * a per-implementation availability map, falling back to the other implementation when the
 * requested one is unavailable. The resolver is pure and stateless: it reads the dictionary and
 * returns a selection record. The other records carry availability, per-implementation
 * descriptors, and a combined overview for callers.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.DomainServices;

public sealed record CodeServerImplementationSelection(
    string RequestedImplementation,
    string ActiveImplementation,
    bool LocalCodeAvailable,
    bool ActiveImplementationAvailable,
    string? FallbackReason,
    string? UnavailableReason);

public static class CodeServerImplementationResolver
{
    public static CodeServerImplementationSelection Resolve(
        string? requestedImplementation,
        IReadOnlyDictionary<string, CodeServerImplementationAvailability> availabilityByImplementation)
    {
        var requested = VsCodeServerImplementationIds.Normalize(requestedImplementation, "code-server");
        // Missing map entries get defaults, so the lookups below never fail. An absent
        // "code-server" is treated as visible but unavailable, and an absent "code-serve-web" as
        // hidden and unavailable.
        var localCodeAvailability = availabilityByImplementation.TryGetValue(
            "code-server",
            out var localCode)
            ? localCode
            : new CodeServerImplementationAvailability(
                IsVisible: true,
                IsAvailable: false,
                UnavailableReason: "code-server is not registered.");
        var codeServerWebAvailability = availabilityByImplementation.TryGetValue(
            "code-serve-web",
            out var codeServerWeb)
            ? codeServerWeb
            : new CodeServerImplementationAvailability(
                IsVisible: false,
                IsAvailable: false,
                UnavailableReason: "code serve-web is not registered.");

        // Any requested id other than "code-serve-web" is checked against the "code-server" entry.
        var requestedAvailability = requested == "code-serve-web"
            ? codeServerWebAvailability
            : localCodeAvailability;

        if (requestedAvailability.IsAvailable)
        {
            return new CodeServerImplementationSelection(
                requested,
                requested,
                codeServerWebAvailability.IsAvailable,
                true,
                null,
                null);
        }

        // Example: "code-server" is requested and unavailable while "code-serve-web" is available.
        // The result is Active "code-serve-web", a FallbackReason naming both, and
        // UnavailableReason taken from the code-server entry.
        var fallback = requested == "code-server"
            ? "code-serve-web"
            : "code-server";
        var fallbackAvailability = fallback == "code-serve-web"
            ? codeServerWebAvailability
            : localCodeAvailability;

        if (fallbackAvailability.IsAvailable)
        {
            return new CodeServerImplementationSelection(
                requested,
                fallback,
                codeServerWebAvailability.IsAvailable,
                true,
                $"Requested implementation '{requested}' is unavailable; using '{fallback}' instead.",
                requestedAvailability.UnavailableReason);
        }

        // When neither implementation is available, Active stays the requested id with
        // ActiveImplementationAvailable false. UnavailableReason takes the first non-null of the
        // requested reason, the fallback reason, and the generic message.
        return new CodeServerImplementationSelection(
            requested,
            requested,
            codeServerWebAvailability.IsAvailable,
            false,
            requestedAvailability.UnavailableReason,
            requestedAvailability.UnavailableReason ?? fallbackAvailability.UnavailableReason ?? "No managed code editor implementation is currently available.");
    }
}

/// <summary>
/// Value type of the map passed to Resolve, keyed by implementation id. The runtime fields are
/// optional and default to null.
/// </summary>
public sealed record CodeServerImplementationAvailability(
    bool IsVisible,
    bool IsAvailable,
    string? UnavailableReason,
    string? RuntimeSource = null,
    string? RuntimeVersion = null,
    string? RuntimeHome = null,
    string? InstallState = null);

public sealed record CodeServerImplementationDescriptor(
    string ImplementationId,
    string Label,
    bool Visible,
    bool Available,
    bool Active,
    IReadOnlyList<string> Capabilities,
    string? DataDirectory,
    string? VaultId,
    string? VaultName,
    string? UnavailableReason,
    string? RuntimeSource = null,
    string? RuntimeVersion = null,
    string? RuntimeHome = null,
    string? InstallState = null);

/// <summary>
/// Pairs the resolved selection with the descriptor list, so callers get both from one object.
/// </summary>
public sealed record CodeServerImplementationOverview(
    CodeServerImplementationSelection Selection,
    IReadOnlyList<CodeServerImplementationDescriptor> Implementations);
