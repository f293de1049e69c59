/*
 * Decides whether a request may trigger a launch on the host: only outside a container, from a
 * loopback address, and with no proxy forwarding headers. The HttpContext overload gathers those
 * three inputs, and the second overload applies the rule to plain values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Http;

namespace CalsaBex.Web.Startup;

public static class HostPathLaunchPolicy
{
    private static readonly string[] ForwardingHeaderNames =
    [
        "Forwarded",
        "X-Real-IP"
    ];

    public static bool IsHostLaunchPossible(HttpContext httpContext)
    {
        if (httpContext == null)
        {
            return false;
        }

        return IsHostLaunchPossible(
            EnvironmentDetector.IsContainerEnvironment(),
            httpContext.Connection.RemoteIpAddress,
            httpContext.Request.Headers.Keys);
    }

    public static bool IsHostLaunchPossible(
        bool isContainer,
        IPAddress remoteAddress,
        IEnumerable<string> requestHeaderNames)
    {
        if (isContainer || !IsLoopback(remoteAddress))
        {
            return false;
        }

        return !requestHeaderNames.Any(IsForwardingHeader);
    }

    private static bool IsLoopback(IPAddress address)
    {
        if (address == null)
        {
            return false;
        }

        var normalizedAddress = address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
        return IPAddress.IsLoopback(normalizedAddress);
    }

    private static bool IsForwardingHeader(string name)
    {
        // Matching ignores case: x-forwarded-for hits the prefix and forwarded hits the list.
        return name.StartsWith("X-Forwarded-", StringComparison.OrdinalIgnoreCase)
               || ForwardingHeaderNames.Any(header =>
                   string.Equals(header, name, StringComparison.OrdinalIgnoreCase));
    }
}
