using Orleans;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans;
using Volo.Abp;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Services;

/// <summary>
/// Reads and sets the Quavazo public pool for the debug panel through the ledger grain that holds
/// it. Only the public balance can be set; hero bindings and other fields are refused.
/// </summary>
[AutoConstructor]
public partial class QuavazoDebugAppService : ApplicationService
{
    /// <summary>
    /// The ledger keeps the public pool at zero or above (SetDebugBalancesAsync floors it); the
    /// balance travels as a JSON number (REST and the gRPC mapper), exact up to 2^53 - 1.
    /// </summary>
    internal const long MinimumAllowedBalance = 0L;
    internal const long MaximumAllowedBalance = (1L << 53) - 1;

    private readonly IGrainFactory _grainFactory;

    public async Task<QuavazoDebugStateDto> GetAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return ToDto(await _grainFactory.GetQuavazoGrain().GetSnapshotAsync());
    }

    public async Task<QuavazoDebugStateDto> UpdateAsync(UpdateQuavazoDebugStateRequestDto input, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (input.ExtraProperties is { Count: > 0 })
        {
            throw new UserFriendlyException(
                $"Only the public balance can be set; not supported: {string.Join(", ", input.ExtraProperties.Keys)}.",
                QuavazoDebugErrorCodes.UnsupportedScope);
        }

        if (input.PublicBalance < MinimumAllowedBalance || input.PublicBalance > MaximumAllowedBalance)
        {
            throw new UserFriendlyException(
                $"The public balance must lie between {MinimumAllowedBalance} and {MaximumAllowedBalance}.",
                QuavazoDebugErrorCodes.BalanceOutOfRange);
        }

        return ToDto(await _grainFactory.GetQuavazoGrain().SetDebugBalancesAsync(input.PublicBalance, DateTime.UtcNow));
    }

    private static QuavazoDebugStateDto ToDto(QuavazoSnapshot snapshot)
    {
        return new QuavazoDebugStateDto
        {
            // The ledger grain holds the pool and takes debug writes.
            Enabled = true,
            PublicBalance = snapshot.PublicBalance,
            TotalBalance = snapshot.AccumulatedTotalBalance,
            MinimumAllowedBalance = MinimumAllowedBalance,
            MaximumAllowedBalance = MaximumAllowedBalance,
            UpdatedAtUtc = snapshot.UpdatedAtUtc is { } updatedAtUtc
                ? new DateTimeOffset(DateTime.SpecifyKind(updatedAtUtc, DateTimeKind.Utc))
                : DateTimeOffset.MinValue
        };
    }
}
