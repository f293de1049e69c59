/*
 * Enumerates two quick action script platforms: Windows PowerShell and Unix Bash.
 */
using CalsaBex.Orleans;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net.Sockets;

namespace CalsaBex.DomainServices;

internal enum QuickActionScriptPlatform
{
    WindowsPowerShell,
    UnixBash
}
