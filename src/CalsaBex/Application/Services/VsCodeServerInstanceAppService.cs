/*
 * Lists code-server instances and handles requests to shut one down. ListAsync reads the resolved
 * settings, asks the manager whether a managed launch is active, may add one "observed" entry for
 * the configured host and port, and then appends the managed snapshots held by the registry.
 * ShutdownAsync builds the observed instance id with the same registry helper that listing uses,
 * refuses that id, and passes any other id to the registry. A NotFound outcome from the registry
 * becomes a business exception.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace CalsaBex.Application.Services;

public sealed class VsCodeServerInstanceAppService : IVsCodeServerInstanceAppService
{
    /// <summary>
    /// The listing entry for the observed endpoint and the exception for a refused shutdown both
    /// use this text, so the reason shown in the list matches the error returned.
    /// </summary>
    private const string ObservedShutdownBlockedReason =
        "TallaTia does not control this Code Server instance. Stop it where it was started.";

    private VsCodeServerSettingsService _settingsService;
    private VsCodeServerManager _vsCodeServerManager;
    private CodeServerInstanceRegistry _instanceRegistry;
    private TimeProvider _timeProvider;

    public VsCodeServerInstanceAppService(
        VsCodeServerSettingsService settingsService,
        VsCodeServerManager vsCodeServerManager,
        CodeServerInstanceRegistry instanceRegistry,
        TimeProvider timeProvider)
    {
        _settingsService = settingsService;
        _vsCodeServerManager = vsCodeServerManager;
        _instanceRegistry = instanceRegistry;
        _timeProvider = timeProvider;
    }

    public async Task<VsCodeServerInstancesResponseDto> ListAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.GetResolvedSettingsAsync(cancellationToken);
        var managedActive = _vsCodeServerManager.IsManagedLaunchActive(settings);
        var instances = new List<VsCodeServerInstanceDto>();

        // The observed entry is added before the managed snapshots, so when it is present it is
        // always the first item in Instances.
        if (IsObservedEndpointListed(settings, managedActive))
        {
            instances.Add(BuildObservedInstance(settings.CodeServer));
        }

        instances.AddRange(_instanceRegistry.ListManagedSnapshots().Select(BuildManagedInstance));

        // ManagedEnabled reports the same managed-launch flag that decided whether the observed
        // endpoint is listed.
        return new VsCodeServerInstancesResponseDto
        {
            ServerTimeUtc = _timeProvider.GetUtcNow(),
            IdleTtlSeconds = _instanceRegistry.IdleTtlSeconds,
            ManagedEnabled = managedActive,
            Instances = instances
        };
    }

    public async Task ShutdownAsync(string instanceId, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.GetResolvedSettingsAsync(cancellationToken);
        // The observed id is rebuilt from the current settings rather than from an earlier list
        // call. If host or port changed since listing, an old observed id no longer matches here
        // and goes to the registry instead.
        var observedInstanceId = CodeServerInstanceRegistry.BuildObservedInstanceId(
            settings.CodeServer.Host,
            settings.CodeServer.Port);

        if (string.Equals(instanceId, observedInstanceId, StringComparison.Ordinal))
        {
            throw new BusinessException(
                "PCode.VsCodeServer.InstanceNotControlled",
                ObservedShutdownBlockedReason);
        }

        // Only NotFound is turned into an error. Every other outcome returns normally to the
        // caller.
        var outcome = await _instanceRegistry.ShutdownManagedAsync(instanceId, cancellationToken);
        if (outcome == CodeServerShutdownOutcome.NotFound)
        {
            throw new BusinessException(
                "PCode.VsCodeServer.InstanceNotFound",
                $"Code Server instance '{instanceId}' was not found.");
        }
    }

    /// <summary>
    /// With no managed launch active, the configured endpoint is always listed. With one active, it
    /// is hidden only when the resolved source is "server-defaults", the fallback value that
    /// NormalizeSource in the settings service produces. For example, managed active with source
    /// "external" is listed, and with "server-defaults" it is not.
    /// </summary>
    private static bool IsObservedEndpointListed(
        VsCodeServerResolvedSettings settings,
        bool managedActive)
    {
        if (!managedActive)
        {
            return true;
        }

        return !string.Equals(
            settings.CodeServer.Source,
            "server-defaults",
            StringComparison.Ordinal);
    }

    /// <summary>
    /// The status is fixed at "running" and shutdown is always refused, whatever state the endpoint
    /// is really in. Target and the timestamps are left unset.
    /// </summary>
    private static VsCodeServerInstanceDto BuildObservedInstance(VsCodeServerImplementationResolvedSettings endpoint)
    {
        return new VsCodeServerInstanceDto
        {
            InstanceId = CodeServerInstanceRegistry.BuildObservedInstanceId(endpoint.Host, endpoint.Port),
            Ownership = "observed",
            Status = "running",
            Host = endpoint.Host,
            Port = endpoint.Port,
            CanShutdown = false,
            ShutdownBlockedReason = ObservedShutdownBlockedReason
        };
    }

    private static VsCodeServerInstanceDto BuildManagedInstance(CodeServerInstanceSnapshot snapshot)
    {
        // Shutdown is offered only for "running" or "failed". "stopping" gets a blocked reason.
        // Any other status gets neither permission nor a reason.
        var canShutdown = snapshot.Status is "running" or "failed";
        return new VsCodeServerInstanceDto
        {
            InstanceId = snapshot.InstanceId,
            Ownership = snapshot.Ownership,
            Status = snapshot.Status,
            Target = snapshot.Target == null
                ? null
                : new VsCodeServerInstanceTargetDto
                {
                    Kind = snapshot.Target.Kind,
                    DisplayPath = snapshot.Target.Path
                },
            Host = snapshot.Host,
            Port = snapshot.Port,
            StartedAtUtc = snapshot.StartedAtUtc,
            LastActivityAtUtc = snapshot.LastActivityAtUtc,
            ExpiresAtUtc = snapshot.ExpiresAtUtc,
            CanShutdown = canShutdown,
            ShutdownBlockedReason = snapshot.Status == "stopping"
                ? "This instance is already stopping."
                : null
        };
    }
}
