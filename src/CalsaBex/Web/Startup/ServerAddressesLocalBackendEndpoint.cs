/*
 * Picks a loopback base URL from the server's current listening addresses. Each address has
 * wildcard hosts rewritten, is parsed, and has any-address hosts mapped to 127.0.0.1. Addresses
 * that don't parse or aren't http/https drop out, and the first plain-HTTP result wins, else the
 * first HTTPS one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using CalsaBex.ClaudeHelper.AI;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Reads the live ASP.NET Core server addresses feature so the in-process MCP endpoint
/// follows the actual loopback URL instead of a stale configured preference.
/// </summary>
public sealed class ServerAddressesLocalBackendEndpoint : ILocalBackendEndpoint
{
    private readonly IServer _server;
    private const string LoopbackHost = "127.0.0.1";

    public ServerAddressesLocalBackendEndpoint(IServer server)
    {
        _server = server;
    }

    /// <summary>
    /// Evaluated on each access, so it follows the feature's current list; null when the feature is
    /// missing or no address qualifies.
    /// </summary>
    public string? BaseUrl => SelectBaseUrl(_server.Features.Get<IServerAddressesFeature>()?.Addresses);

    public static string? SelectBaseUrl(IEnumerable<string>? addresses)
    {
        var candidates = (addresses ?? Array.Empty<string>())
            .Select(TryMapToLoopback)
            .OfType<string>()
            .ToArray();

        return candidates.FirstOrDefault(url => url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            ?? candidates.FirstOrDefault();
    }

    private static string? TryMapToLoopback(string address)
    {
        var value = address
            .Replace("://+:", "://0.0.0.0:", StringComparison.Ordinal)
            .Replace("://*:", "://0.0.0.0:", StringComparison.Ordinal);

        if (!Uri.TryCreate(value, UriKind.Absolute, out var uri)
            || uri.Scheme is not ("http" or "https"))
        {
            return null;
        }

        var host = uri.Host.Trim('[', ']');
        // Uri.Host keeps IPv6 brackets, so they are trimmed for the comparison and put back for
        // other IPv6 hosts; "[::1]" stays "[::1]", while "[::]" becomes 127.0.0.1.
        var loopback = host is "0.0.0.0" or "::"
            ? LoopbackHost
            : host.Contains(':') ? "[" + host + "]" : host;
        return $"{uri.Scheme}://{loopback}:{uri.Port}";
    }
}
