/*
 * Internal three-way choice for a history sample: skip it, hold it, or write it.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Channels;

namespace CalsaBex.Application.Services;

internal enum TokenMonitorHistoryDecision
{
    Skip,
    Hold,
    Write
}
