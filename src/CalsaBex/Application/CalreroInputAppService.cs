/*
 * Checks an incoming content request, builds a new message record with a fresh id and UTC
 * timestamps, and saves it through the injected store. It returns the id the store reports, and
 * rejects blank input before anything is stored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using Volo.Abp;

namespace CalsaBex.Application
{
    public sealed class CalreroInputAppService
    {
        private readonly ICalreroInputStore _store;
        private readonly ILogger<CalreroInputAppService> _logger;

        public CalreroInputAppService(ICalreroInputStore store, ILogger<CalreroInputAppService> logger)
        {
            _store = store;
            _logger = logger;
        }

        public async Task<CalreroInputMessageResponseDto> PersistAsync(CalreroInputMessageRequestDto request, CancellationToken cancellationToken = default)
        {
            // A null request and whitespace-only content are rejected the same way, so the Trim
            // calls below never run on a null request or content.
            if (request is null || string.IsNullOrWhiteSpace(request.Content))
            {
                throw new BusinessException(
                    code: "HAGINPUT_INPUT_CONTENT_REQUIRED",
                    message: "Content is required.",
                    logLevel: LogLevel.Warning);
            }

            var message = new CalreroInputMessage
            {
                Id = Guid.NewGuid(),
                Content = request.Content.Trim(),
                SourceContext = string.IsNullOrWhiteSpace(request.SourceContext) ? null : request.SourceContext.Trim(),
                ClientTimestampUtc = request.Timestamp?.ToUniversalTime(),
                CreatedAtUtc = DateTime.UtcNow
            };

            // A storage failure is logged and rethrown, so the caller never gets an id for a
            // message that was not saved.
            try
            {
                var id = await _store.InsertAsync(message, cancellationToken);
                // The response carries the id returned by the store, not message.Id directly.
                return new CalreroInputMessageResponseDto { Id = id };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to persist haginput input message.");
                throw;
            }
        }
    }
}
