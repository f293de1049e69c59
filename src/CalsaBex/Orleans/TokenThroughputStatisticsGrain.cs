using Microsoft.Extensions.Logging;
using CalsaBex.SignalR;

namespace CalsaBex.Orleans;

/// <summary>
/// Token Throughput Statistics Grain using a circular buffer of minute buckets
/// </summary>
public class TokenThroughputStatisticsGrain : Grain, ITokenThroughputStatisticsGrain
{
	private Microsoft.Extensions.Logging.ILogger<TokenThroughputStatisticsGrain> _logger;
	private CalsaBex.SignalR.IMessageService _messageService;

	// Configuration for 30-minute sliding window
	private const int WindowSizeMinutes = 30;
	private const int MaxHistoryRecords = 50;

	// Circular buffer for sliding window statistics
	private readonly CalsaBex.Orleans.TokenThroughputStatisticsGrain.MinuteBucket[] _minuteBuckets;
	private int _currentMinuteOffset;

	// Recent history with max size
	private readonly System.Collections.Generic.Queue<CalsaBex.Orleans.TokenThroughputStatisticsGrain.TokenRecord> _tokenHistory;

	// Cumulative totals
	private long _totalInputTokens;
	private long _totalRegularInputTokens;
	private long _totalCacheInputTokens;
	private long _totalOutputTokens;

	// Last broadcast state for change detection
	private (int InputRate, int RegularInputRate, int CacheInputRate, int OutputRate) _lastBroadcastThroughput;

	// Timer to drive periodic tasks
	private IGrainTimer? _timer;

	/// <summary>
	/// Initialize throughput statistics grain with circular buffer
	/// </summary>
	public TokenThroughputStatisticsGrain(
		Microsoft.Extensions.Logging.ILogger<TokenThroughputStatisticsGrain> logger,
		CalsaBex.SignalR.IMessageService messageService)
	{
		_logger = logger;
		_messageService = messageService;
		_minuteBuckets = new CalsaBex.Orleans.TokenThroughputStatisticsGrain.MinuteBucket[WindowSizeMinutes];
		_currentMinuteOffset = -1;
		_tokenHistory = new System.Collections.Generic.Queue<CalsaBex.Orleans.TokenThroughputStatisticsGrain.TokenRecord>();
		// -1 can never be a computed rate, so the first timer tick always broadcasts.
		_lastBroadcastThroughput = (-1, -1, -1, -1);
	}

	public override Task OnActivateAsync(CancellationToken cancellationToken)
	{
		_logger.LogInformation("Activating TokenThroughputStatisticsGrain timer for user {UserId}", this.GetPrimaryKeyString());
		// A zero due time runs the first rotate and broadcast immediately on activation, then
		// every 5 seconds.
		_timer = this.RegisterGrainTimer(OnTimerCallback, TimeSpan.Zero, TimeSpan.FromSeconds(5));
		return base.OnActivateAsync(cancellationToken);
	}

	public override Task OnDeactivateAsync(DeactivationReason reason, CancellationToken cancellationToken)
	{
		_timer?.Dispose();
		_logger.LogInformation("Deactivating TokenThroughputStatisticsGrain timer for user {UserId}", this.GetPrimaryKeyString());
		return base.OnDeactivateAsync(reason, cancellationToken);
	}

	private async Task OnTimerCallback(CancellationToken token)
	{
		RotateBucketsIfNeeded(DateTime.UtcNow);
		await BroadcastTokenThroughputAsync();
	}

	/// <summary>
	/// Get the minute offset bucket index for a timestamp (clock synchronized)
	/// </summary>
	private int GetBucketIndex(DateTime timestamp)
	{
		// Use total minutes since UTC epoch to ensure global time synchronization
		// This ensures all grains share the same time bucket boundaries
		var totalMinutes = (long)(timestamp - DateTime.UnixEpoch).TotalMinutes;
		// The index equals the minute offset modulo 30, so a report always lands in the same slot
		// that RotateBucketsIfNeeded clears for that minute.
		return (int)(totalMinutes % WindowSizeMinutes);
	}

	/// <summary>
	/// Get the actual minute offset (monotonically increasing)
	/// </summary>
	private int GetMinuteOffset(DateTime timestamp)
	{
		return (int)(timestamp - DateTime.UnixEpoch).TotalMinutes;
	}

	/// <summary>
	/// Rotate buckets if time has advanced (expire old buckets)
	/// </summary>
	private void RotateBucketsIfNeeded(DateTime currentTime)
	{
		var currentMinute = GetMinuteOffset(currentTime);

		// -1 means no rotation has happened yet; the first call only records the current minute
		// and clears nothing.
		if (_currentMinuteOffset == -1)
		{
			_currentMinuteOffset = currentMinute;
			return;
		}

		// If we've moved to a new minute
		if (currentMinute > _currentMinuteOffset)
		{
			// Clear all buckets that are older than window size
			for (var m = _currentMinuteOffset + 1; m <= currentMinute; m++)
			{
				var oldBucketIndex = m % WindowSizeMinutes;

				// If this bucket is older than our window, clear it
				if (_minuteBuckets[oldBucketIndex].MinuteOffset < currentMinute - WindowSizeMinutes + 1)
				{
					_minuteBuckets[oldBucketIndex] = new MinuteBucket();
				}
			}

			_currentMinuteOffset = currentMinute;
		}
	}

	/// <summary>
	/// Check if a bucket is too old (outside window)
	/// </summary>
	private bool IsBucketExpired(MinuteBucket bucket, int currentMinuteOffset)
	{
		return bucket.MinuteOffset < currentMinuteOffset - WindowSizeMinutes + 1;
	}

	/// <summary>
	/// Report token consumption into the circular buffer
	/// </summary>
	public Task ReportTokenConsumptionAsync(CalsaBex.Application.Contracts.Dto.TokenConsumptionReport report)
	{
		var now = DateTime.UtcNow;
		var bucketIndex = GetBucketIndex(now);

		var (regularInputTokens, cacheInputTokens, inputTokens) = NormalizeInputBreakdown(report);

		// Rotation must run before the bucket check below so _currentMinuteOffset is the current
		// minute; otherwise a report crossing a minute boundary would mix into the old slot.
		RotateBucketsIfNeeded(now);

		// Add to the bucket for the current minute
		var bucket = _minuteBuckets[bucketIndex];
		// A slot still holding a minute from 30 or more minutes ago is overwritten rather than
		// added to, so stale counts never leak into the current minute.
		if (bucket.MinuteOffset != _currentMinuteOffset)
		{
			// Bucket is old or uninitialized, replace it
			_minuteBuckets[bucketIndex] = new MinuteBucket(
				_currentMinuteOffset,
				inputTokens,
				regularInputTokens,
				cacheInputTokens,
				report.OutputTokens);
		}
		else
		{
			// Same bucket, accumulate
			_minuteBuckets[bucketIndex] = new MinuteBucket(
				_currentMinuteOffset,
				bucket.InputTokens + inputTokens,
				bucket.RegularInputTokens + regularInputTokens,
				bucket.CacheInputTokens + cacheInputTokens,
				bucket.OutputTokens + report.OutputTokens);
		}

		// Update cumulative totals
		_totalInputTokens += inputTokens;
		_totalRegularInputTokens += regularInputTokens;
		_totalCacheInputTokens += cacheInputTokens;
		_totalOutputTokens += report.OutputTokens;

		// Add to history with max size limit
		var record = new TokenRecord(now, inputTokens, regularInputTokens, cacheInputTokens, report.OutputTokens);
		_tokenHistory.Enqueue(record);

		// Keep only recent history
		while (_tokenHistory.Count > MaxHistoryRecords)
		{
			// At most 50 records are kept; the oldest are dropped first.
			_tokenHistory.Dequeue();
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Get current token throughput
	/// </summary>
	public Task<CalsaBex.Application.Contracts.Dto.TokenThroughputDto> GetCurrentThroughputAsync()
	{
		RotateBucketsIfNeeded(DateTime.UtcNow);

		var (inputRate, regularInputRate, cacheInputRate, outputRate) = CalculateThroughput();

		var dto = new CalsaBex.Application.Contracts.Dto.TokenThroughputDto
		{
			InputTokensPerMinute = inputRate,
			RegularInputTokensPerMinute = regularInputRate,
			CacheInputTokensPerMinute = cacheInputRate,
			OutputTokensPerMinute = outputRate,
			TotalInputTokens = _totalInputTokens,
			TotalRegularInputTokens = _totalRegularInputTokens,
			TotalCacheInputTokens = _totalCacheInputTokens,
			TotalOutputTokens = _totalOutputTokens,
			LastUpdated = DateTime.UtcNow
		};

		return Task.FromResult(dto);
	}

	/// <summary>
	/// Get current throughput for a specific session.
	/// Since sessionId is no longer used for grain routing, this returns
	/// the global throughput statistics from last 30 minutes.
	/// </summary>
	public Task<CalsaBex.Application.Contracts.Dto.TokenThroughputDto> GetSessionThroughputAsync(string sessionId)
	{
		// Since sessionId is not used for routing anymore, return global throughput
		return GetCurrentThroughputAsync();
	}

	/// <summary>
	/// Get recent token consumption history
	/// </summary>
	public Task<List<CalsaBex.Application.Contracts.Dto.TokenThroughputSnapshot>> GetHistoryAsync(int limit)
	{
		// Zero, negative or over-50 limits all return the full history.
		if (limit <= 0 || limit > MaxHistoryRecords)
		{
			limit = MaxHistoryRecords;
		}

		var history = new List<CalsaBex.Application.Contracts.Dto.TokenThroughputSnapshot>();

		// Copy the most recent records from queue
		foreach (var record in _tokenHistory.Skip(Math.Max(0, _tokenHistory.Count - limit)))
		{
			history.Add(new CalsaBex.Application.Contracts.Dto.TokenThroughputSnapshot
			{
				Timestamp = record.Timestamp,
				InputTokens = record.InputTokens,
				RegularInputTokens = record.RegularInputTokens,
				CacheInputTokens = record.CacheInputTokens,
				OutputTokens = record.OutputTokens
			});
		}

		return Task.FromResult(history);
	}

	/// <summary>
	/// Broadcast token throughput to SignalR clients only if throughput has changed
	/// </summary>
	private async Task BroadcastTokenThroughputAsync()
	{
		try
		{
			// Calculate current throughput from sliding window
			var (inputRate, regularInputRate, cacheInputRate, outputRate) = CalculateThroughput();

			// Only broadcast if throughput has changed
			if (inputRate != _lastBroadcastThroughput.InputRate ||
				regularInputRate != _lastBroadcastThroughput.RegularInputRate ||
				cacheInputRate != _lastBroadcastThroughput.CacheInputRate ||
				outputRate != _lastBroadcastThroughput.OutputRate)
			{
				await _messageService.SendTokenThroughputUpdatedAsync(
					inputRate,
					regularInputRate,
					cacheInputRate,
					outputRate,
					_totalInputTokens,
					_totalRegularInputTokens,
					_totalCacheInputTokens,
					_totalOutputTokens);

				// The last-sent rates are updated only after a successful send, so a failed send
				// is retried on the next tick.
				_lastBroadcastThroughput = (inputRate, regularInputRate, cacheInputRate, outputRate);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Failed to broadcast token throughput update");
		}
	}

	/// <summary>
	/// Calculate current throughput metrics from sliding window
	/// </summary>
	private (int InputRate, int RegularInputRate, int CacheInputRate, int OutputRate) CalculateThroughput()
	{
		int totalRegularInput = 0;
		int totalCacheInput = 0;
		int totalOutput = 0;

		// Sum up non-expired buckets only
		for (var i = 0; i < WindowSizeMinutes; i++)
		{
			var bucket = _minuteBuckets[i];
			// MinuteOffset 0 marks a slot never written (default struct), so unused slots are
			// skipped even before the window has filled once.
			if (bucket.MinuteOffset > 0 && !IsBucketExpired(bucket, _currentMinuteOffset))
			{
				totalRegularInput += bucket.RegularInputTokens;
				totalCacheInput += bucket.CacheInputTokens;
				totalOutput += bucket.OutputTokens;
			}
		}

		// Rates always divide by the full 30 minutes, even right after activation; 600 input
		// tokens in the first minute give 20 per minute, and under 30 tokens in the window rounds
		// down to 0.
		var inputRate = (totalRegularInput + totalCacheInput) / WindowSizeMinutes;
		var regularInputRate = totalRegularInput / WindowSizeMinutes;
		var cacheInputRate = totalCacheInput / WindowSizeMinutes;
		var outputRate = totalOutput / WindowSizeMinutes;

		return (inputRate, regularInputRate, cacheInputRate, outputRate);
	}

	private static (int RegularInputTokens, int CacheInputTokens, int InputTokens) NormalizeInputBreakdown(
		CalsaBex.Application.Contracts.Dto.TokenConsumptionReport report)
	{
		var regularInputTokens = Math.Max(0, report.RegularInputTokens);
		var cacheInputTokens = Math.Max(0, report.CacheInputTokens);
		var inputTokens = Math.Max(0, report.InputTokens);

		// A report carrying only a combined input count is treated as all regular input.
		if (regularInputTokens == 0 && cacheInputTokens == 0 && inputTokens > 0)
		{
			regularInputTokens = inputTokens;
		}

		if (inputTokens == 0 && (regularInputTokens > 0 || cacheInputTokens > 0))
		{
			inputTokens = regularInputTokens + cacheInputTokens;
		}
		else if (inputTokens > 0 && regularInputTokens + cacheInputTokens != inputTokens)
		{
			// Clamped at zero, so a cache count larger than the combined count leaves regular at 0
			// and the parts can still add up to more than InputTokens.
			regularInputTokens = Math.Max(0, inputTokens - cacheInputTokens);
		}

		return (regularInputTokens, cacheInputTokens, inputTokens);
	}

	/// <summary>
	/// Minute bucket for aggregating tokens
	/// </summary>
	private readonly record struct MinuteBucket(
		int MinuteOffset,
		int InputTokens,
		int RegularInputTokens,
		int CacheInputTokens,
		int OutputTokens);

	/// <summary>
	/// Token record for history tracking
	/// </summary>
	private readonly record struct TokenRecord(
		DateTime Timestamp,
		int InputTokens,
		int RegularInputTokens,
		int CacheInputTokens,
		int OutputTokens);
}
