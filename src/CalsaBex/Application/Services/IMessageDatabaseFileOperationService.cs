/*
 * File-level actions on a message database, validating or deleting one file picked by its shard
 * key, each returning a result DTO.
 */
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto.DataManagement;

namespace CalsaBex.Application.Services;

public interface IMessageDatabaseFileOperationService
{
    Task<MessageDatabaseFileValidationResultDto> ValidateFileAsync(
        string shardKey, CancellationToken cancellationToken = default);

    Task<MessageDatabaseFileDeleteResultDto> DeleteFileAsync(
        string shardKey, CancellationToken cancellationToken = default);
}
