/*
 * Works out the addresses and ports an Orleans silo listens on and advertises for silo and gateway
 * traffic, and records where each value came from. Allocate takes OrleansPortAllocationOptions and
 * picks a listening address: either the advertised address or the wildcard address of its family.
 * It then resolves the silo port and after it the gateway port. A configured port is range-checked
 * and test-bound. A port left unset is obtained from the operating system by binding to port 0. A
 * shared set of taken ports keeps the two ports apart. The result type builds endpoints from these
 * values and turns the sources into text labels.
 */
using System.Net;
using System.Net.Sockets;
using Volo.Abp;

namespace CalsaBex.Orleans;

/// <summary>
/// Immutable. Silo and gateway share AdvertisedIPAddress; they differ only in their ports, and
/// their listening addresses are passed separately.
/// </summary>
public sealed class OrleansEndpointAllocationResult
{
    public OrleansEndpointAllocationResult(
        IPAddress advertisedIPAddress,
        IPAddress siloListeningIPAddress,
        IPAddress gatewayListeningIPAddress,
        int siloPort,
        int gatewayPort,
        OrleansEndpointValueSource advertisedIPAddressSource,
        OrleansEndpointValueSource siloListeningIPAddressSource,
        OrleansEndpointValueSource gatewayListeningIPAddressSource,
        OrleansEndpointValueSource siloPortSource,
        OrleansEndpointValueSource gatewayPortSource,
        bool listenOnAnyHostAddress)
    {
        AdvertisedIPAddress = advertisedIPAddress;
        SiloListeningIPAddress = siloListeningIPAddress;
        GatewayListeningIPAddress = gatewayListeningIPAddress;
        SiloPort = siloPort;
        GatewayPort = gatewayPort;
        AdvertisedIPAddressSource = advertisedIPAddressSource;
        SiloListeningIPAddressSource = siloListeningIPAddressSource;
        GatewayListeningIPAddressSource = gatewayListeningIPAddressSource;
        SiloPortSource = siloPortSource;
        GatewayPortSource = gatewayPortSource;
        ListenOnAnyHostAddress = listenOnAnyHostAddress;
    }

    public IPAddress AdvertisedIPAddress { get; }

    public IPAddress SiloListeningIPAddress { get; }

    public IPAddress GatewayListeningIPAddress { get; }

    public int SiloPort { get; }

    public int GatewayPort { get; }

    public OrleansEndpointValueSource AdvertisedIPAddressSource { get; }

    public OrleansEndpointValueSource SiloListeningIPAddressSource { get; }

    public OrleansEndpointValueSource GatewayListeningIPAddressSource { get; }

    public OrleansEndpointValueSource SiloPortSource { get; }

    public OrleansEndpointValueSource GatewayPortSource { get; }

    public bool ListenOnAnyHostAddress { get; }

    /// <summary>
    /// Each endpoint is created anew on every access from the stored address and port.
    /// </summary>
    public IPEndPoint SiloAdvertisedEndpoint => new(AdvertisedIPAddress, SiloPort);

    public IPEndPoint GatewayAdvertisedEndpoint => new(AdvertisedIPAddress, GatewayPort);

    public IPEndPoint SiloListeningEndpoint => new(SiloListeningIPAddress, SiloPort);

    public IPEndPoint GatewayListeningEndpoint => new(GatewayListeningIPAddress, GatewayPort);

    public AddressFamily AddressFamily => AdvertisedIPAddress.AddressFamily;

    public string DescribeSiloSource()
    {
        return $"advertised-ip={ToDisplayLabel(AdvertisedIPAddressSource)}, listening-ip={ToDisplayLabel(SiloListeningIPAddressSource)}, port={ToDisplayLabel(SiloPortSource)}";
    }

    public string DescribeGatewaySource()
    {
        return $"advertised-ip={ToDisplayLabel(AdvertisedIPAddressSource)}, listening-ip={ToDisplayLabel(GatewayListeningIPAddressSource)}, port={ToDisplayLabel(GatewayPortSource)}";
    }

    /// <summary>
    /// An enum value not listed here falls back to its ToString text, which for an undefined value
    /// is its number.
    /// </summary>
    public static string ToDisplayLabel(OrleansEndpointValueSource source)
    {
        return source switch
        {
            OrleansEndpointValueSource.Default => "default",
            OrleansEndpointValueSource.Configured => "configured",
            OrleansEndpointValueSource.Probed => "probed",
            OrleansEndpointValueSource.Derived => "derived",
            _ => source.ToString()
        };
    }
}

public sealed class OrleansEndpointAllocator
{
    /// <summary>
    /// The public constructor probes real sockets through ProbeEphemeralPort. The internal one
    /// accepts any function that returns a port for an address.
    /// </summary>
    private readonly Func<IPAddress, int> _probePort;

    public OrleansEndpointAllocator()
        : this(ProbeEphemeralPort)
    {
    }

    internal OrleansEndpointAllocator(Func<IPAddress, int> probePort)
    {
        _probePort = probePort;
    }

    public OrleansEndpointAllocationResult Allocate(OrleansPortAllocationOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // The advertised address is only ever marked Configured or Default. It is never probed.
        var advertisedSource = options.AdvertisedIPAddressConfigured
            ? OrleansEndpointValueSource.Configured
            : OrleansEndpointValueSource.Default;
        var listeningIPAddress = ResolveListeningIPAddress(options);
        // The listening source is Configured whenever listen-on-any is true or was explicitly set.
        // It is Derived only when the flag was left unset and false, in which case the listening
        // address is the advertised address.
        var listeningSource = options.ListenOnAnyHostAddress
            ? OrleansEndpointValueSource.Configured
            : options.ListenOnAnyHostAddressConfigured
                ? OrleansEndpointValueSource.Configured
                : OrleansEndpointValueSource.Derived;
        // The silo port goes in first. A gateway probe that returns the same number is then
        // retried, and a configured gateway port equal to the silo port throws.
        var allocatedPorts = new HashSet<int>();
        var siloPort = ResolvePort(options.SiloPort, "Orleans:Networking:SiloPort", listeningIPAddress, allocatedPorts, out var siloSource);
        var gatewayPort = ResolvePort(options.GatewayPort, "Orleans:Networking:GatewayPort", listeningIPAddress, allocatedPorts, out var gatewaySource);

        if (siloPort == gatewayPort)
        {
            throw new AbpException("Orleans networking configuration is invalid: 'Orleans:Networking:SiloPort' and 'Orleans:Networking:GatewayPort' must be different.");
        }

        // Silo and gateway receive the same listening address and the same listening source.
        return new OrleansEndpointAllocationResult(
            options.AdvertisedIPAddress,
            listeningIPAddress,
            listeningIPAddress,
            siloPort,
            gatewayPort,
            advertisedSource,
            listeningSource,
            listeningSource,
            siloSource,
            gatewaySource,
            options.ListenOnAnyHostAddress);
    }

    private static IPAddress ResolveListeningIPAddress(OrleansPortAllocationOptions options)
    {
        if (!options.ListenOnAnyHostAddress)
        {
            return options.AdvertisedIPAddress;
        }

        return options.AdvertisedIPAddress.AddressFamily == AddressFamily.InterNetworkV6
            ? IPAddress.IPv6Any
            : IPAddress.Any;
    }

    /// <summary>
    /// A configured port is checked in this order: range, bind test, then clash with the port
    /// already taken. A configured 0 passes all three, because binding to 0 lets the OS choose, and
    /// it is returned as 0 with source Configured.
    /// </summary>
    private int ResolvePort(
        int? configuredPort,
        string configurationKey,
        IPAddress listeningIPAddress,
        ISet<int> allocatedPorts,
        out OrleansEndpointValueSource source)
    {
        if (configuredPort.HasValue)
        {
            EnsureValidPort(configuredPort.Value, configurationKey);
            EnsurePortAvailable(listeningIPAddress, configuredPort.Value, configurationKey);
            if (!allocatedPorts.Add(configuredPort.Value))
            {
                throw new AbpException("Orleans networking configuration is invalid: 'Orleans:Networking:SiloPort' and 'Orleans:Networking:GatewayPort' must be different.");
            }

            source = OrleansEndpointValueSource.Configured;
            return configuredPort.Value;
        }

        // Allows up to 32 probes. A probed port already in the set is skipped, for example a
        // gateway probe that returns the silo's port. After 32 clashes the method throws.
        for (var attempt = 0; attempt < 32; attempt++)
        {
            var probedPort = _probePort(listeningIPAddress);
            // Guards against a substituted probe function that returns a number outside the TCP
            // port range.
            EnsureValidPort(probedPort, configurationKey);
            if (!allocatedPorts.Add(probedPort))
            {
                continue;
            }

            source = OrleansEndpointValueSource.Probed;
            return probedPort;
        }

        throw new AbpException(
            "Unable to allocate an Orleans endpoint port for '" + configurationKey + "' after repeated probing attempts.");
    }

    private static void EnsureValidPort(int port, string configurationKey)
    {
        if (port is < 0 or > 65535)
        {
            throw new AbpException($"Configuration value '{configurationKey}' must be between 0 and 65535.");
        }
    }

    /// <summary>
    /// The socket is disposed when the method returns, so the port is only checked, not held for
    /// Orleans.
    /// </summary>
    private static void EnsurePortAvailable(IPAddress address, int port, string configurationKey)
    {
        try
        {
            using var socket = CreateSocket(address.AddressFamily);
            socket.Bind(new IPEndPoint(address, port));
        }
        catch (SocketException ex)
        {
            throw new AbpException($"Configuration value '{configurationKey}' selects port {port}, but that port is not available on address '{address}'.", ex);
        }
    }

    /// <summary>
    /// Binding to port 0 makes the OS choose a free ephemeral port. That port is read back and
    /// released when the socket is disposed.
    /// </summary>
    private static int ProbeEphemeralPort(IPAddress address)
    {
        using var socket = CreateSocket(address.AddressFamily);
        socket.Bind(new IPEndPoint(address, 0));
        return ((IPEndPoint)socket.LocalEndPoint!).Port;
    }

    private static Socket CreateSocket(AddressFamily addressFamily)
    {
        var socket = new Socket(addressFamily, SocketType.Stream, ProtocolType.Tcp);
        // IPv6Only makes an IPv6 bind test only the IPv6 address, rather than also claiming the
        // IPv4 side as a dual-mode socket would.
        if (addressFamily == AddressFamily.InterNetworkV6)
        {
            socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
        }

        return socket;
    }
}

/// <summary>
/// Holds each networking value together with a flag telling whether it was explicitly configured.
/// SectionName matches the key prefix that the allocator's error messages name.
/// </summary>
public sealed class OrleansPortAllocationOptions
{
    public const string SectionName = "Orleans:Networking";

    public OrleansPortAllocationOptions(
        IPAddress advertisedIPAddress,
        bool listenOnAnyHostAddress,
        int? siloPort,
        int? gatewayPort,
        bool advertisedIPAddressConfigured,
        bool listenOnAnyHostAddressConfigured)
    {
        AdvertisedIPAddress = advertisedIPAddress;
        ListenOnAnyHostAddress = listenOnAnyHostAddress;
        SiloPort = siloPort;
        GatewayPort = gatewayPort;
        AdvertisedIPAddressConfigured = advertisedIPAddressConfigured;
        ListenOnAnyHostAddressConfigured = listenOnAnyHostAddressConfigured;
    }

    public IPAddress AdvertisedIPAddress { get; }

    public bool ListenOnAnyHostAddress { get; }

    /// <summary>
    /// Null means the port is probed rather than taken from configuration. The same holds for
    /// GatewayPort.
    /// </summary>
    public int? SiloPort { get; }

    public int? GatewayPort { get; }

    public bool AdvertisedIPAddressConfigured { get; }

    public bool ListenOnAnyHostAddressConfigured { get; }
}
