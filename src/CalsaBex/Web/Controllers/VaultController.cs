/*
 * Exposes vault operations under api/vaults and turns failures from the vault application service
 * into HTTP status codes with ErrorDto bodies. GetList calls the service directly, while create,
 * update, delete, file listing and file preview each pass a delegate to HandleRequestAsync. That
 * helper maps BusinessException codes to 400 or 404 and turns anything else into a generic 500.
 * OpenInCodeServer has its own catch chain because it adds 409 and 503 outcomes and treats missing
 * launch roots and paths as 404. Every handler logs a target string built from the vault id and,
 * when given, the path.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Dto;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[Route("api/vaults")]
public class VaultController : AbpControllerBase
{
    private readonly IVaultAppService _vaultAppService;
    private readonly ILogger<VaultController> _logger;

    public VaultController(IVaultAppService vaultAppService, ILogger<VaultController> logger)
    {
        _vaultAppService = vaultAppService;
        _logger = logger;
    }

    [HttpGet]
    [ProducesResponseType(typeof(VaultListResponseDto), 200)]
    public Task<VaultListResponseDto> GetList(CancellationToken cancellationToken)
    {
        return _vaultAppService.GetListAsync(cancellationToken);
    }

    [HttpPost]
    [ProducesResponseType(typeof(VaultItemDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    public Task<ActionResult<VaultItemDto>> Create(
        [FromBody] CreateVaultRequestDto input,
        CancellationToken cancellationToken)
    {
        // input can be null when no body is bound; the null-conditional keeps the log target null
        // instead of throwing here, outside HandleRequestAsync's try block, and leaves rejecting
        // the input to the service.
        return HandleRequestAsync(
            () => _vaultAppService.CreateAsync(input, cancellationToken),
            "create vault",
            input?.PhysicalPath);
    }

    [HttpPut("{id}")]
    [ProducesResponseType(typeof(VaultItemDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    public Task<ActionResult<VaultItemDto>> Update(
        string id,
        [FromBody] UpdateVaultRequestDto input,
        CancellationToken cancellationToken)
    {
        return HandleRequestAsync(
            () => _vaultAppService.UpdateAsync(id, input, cancellationToken),
            "update vault",
            id);
    }

    [HttpDelete("{id}")]
    [ProducesResponseType(typeof(DeleteVaultResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    public Task<ActionResult<DeleteVaultResponseDto>> Delete(
        string id,
        [FromQuery] bool deleteLocalFiles = false,
        CancellationToken cancellationToken = default)
    {
        // deleteLocalFiles is false unless the query string sets it. A LocalCleanupFailed code
        // from the service is listed in IsBadRequestCode, so it returns 400 rather than 500.
        return HandleRequestAsync(
            () => _vaultAppService.DeleteAsync(id, deleteLocalFiles, cancellationToken),
            "delete vault",
            id);
    }

    [HttpGet("{id}/files")]
    [ProducesResponseType(typeof(VaultFileListResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    public Task<ActionResult<VaultFileListResponseDto>> GetFiles(
        string id,
        [FromQuery(Name = "path")] string? path,
        CancellationToken cancellationToken)
    {
        return HandleRequestAsync(
            () => _vaultAppService.GetFilesAsync(id, path, cancellationToken),
            "list vault files",
            string.IsNullOrWhiteSpace(path) ? id : $"{id}:{path}");
    }

    [HttpGet("{id}/files/content")]
    [ProducesResponseType(typeof(VaultFilePreviewResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    public Task<ActionResult<VaultFilePreviewResponseDto>> GetFilePreview(
        string id,
        [FromQuery(Name = "path")] string path,
        CancellationToken cancellationToken)
    {
        return HandleRequestAsync(
            () => _vaultAppService.GetFilePreviewAsync(id, path, cancellationToken),
            "get vault file preview",
            $"{id}:{path}");
    }

    [HttpPost("{id}/open-in-code-server")]
    [ProducesResponseType(typeof(VsCodeServerLaunchResponseDto), 200)]
    [ProducesResponseType(typeof(ErrorDto), 400)]
    [ProducesResponseType(typeof(ErrorDto), 404)]
    [ProducesResponseType(typeof(ErrorDto), 409)]
    [ProducesResponseType(typeof(ErrorDto), 503)]
    [ProducesResponseType(typeof(ErrorDto), 500)]
    public async Task<ActionResult<VsCodeServerLaunchResponseDto>> OpenInCodeServer(
        string id,
        [FromQuery(Name = "path")] string? path,
        [FromQuery] string? currentInterfaceLanguage = null,
        CancellationToken cancellationToken = default)
    {
        // Computed before the try so every catch clause below logs the same target format used by
        // GetFiles.
        var target = string.IsNullOrWhiteSpace(path) ? id : $"{id}:{path}";

        try
        {
            var response = await _vaultAppService.OpenInCodeServerAsync(
                id,
                path,
                currentInterfaceLanguage,
                cancellationToken);
            return Ok(response);
        }
        catch (BusinessException exception) when (IsBadRequestCode(exception.Code))
        {
            _logger.LogWarning(exception, "Rejected Code Server launch for vault target '{Target}'.", target);
            return BadRequest(CreateError(exception));
        }
        catch (BusinessException exception) when (
            string.Equals(exception.Code, "PCode.Vault.NotFound", StringComparison.Ordinal)
            || string.Equals(exception.Code, "PCode.Vault.LaunchRootMissing", StringComparison.Ordinal)
            || string.Equals(exception.Code, "PCode.Vault.LaunchPathNotFound", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "Vault target '{Target}' was unavailable while opening Code Server.", target);
            return NotFound(CreateError(exception));
        }
        catch (BusinessException exception) when (
            string.Equals(exception.Code, "PCode.VsCodeServer.Disabled", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "VSCode Server is disabled for vault target '{Target}'.", target);
            return Conflict(CreateError(exception));
        }
        catch (BusinessException exception) when (
            string.Equals(exception.Code, "PCode.VsCodeServer.Unavailable", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "VSCode Server is unavailable for vault target '{Target}'.", target);
            return StatusCode(503, CreateError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to open Code Server for vault target '{Target}'.", target);
            return StatusCode(500, new ErrorDto
            {
                Error = "Failed to open Code Server.",
                ErrorCode = "PCode.Vault.CodeServerOpenFailed"
            });
        }
    }

    /// <summary>
    /// Awaits the delegate inside the try, so both a synchronous throw and a faulted task are
    /// caught, and wraps a successful result in a 200 OkObjectResult. operationName is used both in
    /// log messages and in the 500 text, e.g. "delete vault" becomes "Failed to delete vault.".
    /// </summary>
    private async Task<ActionResult<T>> HandleRequestAsync<T>(
        Func<Task<T>> action,
        string operationName,
        string? target)
    {
        try
        {
            var response = await action();
            return Ok(response);
        }
        catch (BusinessException exception) when (IsBadRequestCode(exception.Code))
        {
            _logger.LogWarning(exception, "Rejected vault operation '{OperationName}' for target '{Target}'.", operationName, target);
            return BadRequest(CreateError(exception));
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.Vault.NotFound", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "Vault target '{Target}' was not found during '{OperationName}'.", target, operationName);
            return NotFound(CreateError(exception));
        }
        catch (BusinessException exception) when (string.Equals(exception.Code, "PCode.Vault.FileNotFound", StringComparison.Ordinal))
        {
            _logger.LogWarning(exception, "Vault file target '{Target}' was not found during '{OperationName}'.", target, operationName);
            return NotFound(CreateError(exception));
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to {OperationName} for target '{Target}'.",
                operationName, target);

            return StatusCode(500, new ErrorDto
            {
                Error = $"Failed to {operationName}.",
                ErrorCode = "PCode.Vault.OperationFailed"
            });
        }
    }

    /// <summary>
    /// Comparisons are ordinal and case-sensitive, so a code that differs only in letter case is
    /// not matched and falls through to the later catch clauses. A null code matches none of the
    /// entries and returns false.
    /// </summary>
    private static bool IsBadRequestCode(string code)
    {
        return string.Equals(code, "PCode.Vault.IdRequired", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.NameRequired", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.PathRequired", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.PhysicalPathInvalid", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.ObsidianAppConfigInvalid", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.ReservedType", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.ReservedMutation", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.RelativePathRequired", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.RelativePathTraversal", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.FilePathInvalid", StringComparison.Ordinal)
               || string.Equals(code, "PCode.Vault.LocalCleanupFailed", StringComparison.Ordinal);
    }

    /// <summary>
    /// The exception's message and code are passed to the client unchanged, so whatever text the
    /// service puts in a BusinessException becomes the response body.
    /// </summary>
    private static ErrorDto CreateError(BusinessException exception)
    {
        return new ErrorDto
        {
            Error = exception.Message,
            ErrorCode = exception.Code
        };
    }
}
