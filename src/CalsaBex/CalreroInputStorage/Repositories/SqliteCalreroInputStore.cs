/*
 * Stores and reads input messages in SQLite through LinqToDB. Each call opens a fresh connection
 * from the factory and disposes it when the call ends. Insert writes a message under the id it
 * already carries, and Get reads it back by that id.
 */
using LinqToDB;
using LinqToDB.Async;
using Microsoft.Extensions.Logging;
using CalsaBex.CalreroInputStorage.Infrastructure;
using CalsaBex.DomainServices;
using Volo.Abp.Domain.Entities;

namespace CalsaBex.CalreroInputStorage.Repositories;

public class SqliteCalreroInputStore(
    CalreroInputConnectionFactory connectionFactory,
    ILogger<SqliteCalreroInputStore> logger) : ICalreroInputStore
{
    /// <summary>
    /// The id comes from the message, not the database, so inserting the same id twice breaks the
    /// primary key and the insert fails.
    /// </summary>
    public async Task<Guid> InsertAsync(CalreroInputMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(message);

        await using var db = await connectionFactory.CreateAsync(cancellationToken);
        await db.InsertAsync(new CalreroInputMessageRecord
        {
            Id = message.Id,
            Content = message.Content,
            SourceContext = message.SourceContext,
            ClientTimestampUtc = message.ClientTimestampUtc,
            CreatedAtUtc = message.CreatedAtUtc
        }, token: cancellationToken);

        logger.LogDebug("Stored input message {MessageId}", message.Id);
        return message.Id;
    }

    /// <summary>
    /// SQLite keeps no kind with a stored time, so times read back are marked UTC as written.
    /// </summary>
    public async Task<CalreroInputMessage> GetAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var db = await connectionFactory.CreateAsync(cancellationToken);
        // A missing row throws EntityNotFoundException instead of returning null.
        var record = await db.GetTable<CalreroInputMessageRecord>()
            .FirstOrDefaultAsync(item => item.Id == id, cancellationToken)
            ?? throw new EntityNotFoundException(typeof(CalreroInputMessage), id);

        return new CalreroInputMessage
        {
            Id = record.Id,
            Content = record.Content,
            SourceContext = record.SourceContext,
            ClientTimestampUtc = record.ClientTimestampUtc is { } clientTimestamp
                ? DateTime.SpecifyKind(clientTimestamp, DateTimeKind.Utc)
                : null,
            CreatedAtUtc = DateTime.SpecifyKind(record.CreatedAtUtc, DateTimeKind.Utc)
        };
    }
}
