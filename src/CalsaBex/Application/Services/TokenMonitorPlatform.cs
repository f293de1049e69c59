/*
 * Internal enum of the three operating systems the token monitor distinguishes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalsaBex.Application.Services;

internal enum TokenMonitorPlatform
{
    Linux,
    MacOS,
    Windows
}
