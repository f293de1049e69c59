/*
 * Holds the dependencies and the YAML serializer, and implements the cached config read used by
 * every management method. GetConfigAsync takes the project's gate and calls GetConfigCoreAsync.
 * That helper returns the cached config or loads it through the parser. Load failures are reduced
 * to the not-found and invalid-config exception types, and only successful loads are cached.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;
using CalsaBex.Application.MonoSpecs;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization.TypeInspectors;

namespace CalsaBex.ClaudeHelper.Services;

/// <summary>
/// MonoSpecs 主应用服务实现
/// </summary>
public partial class MonoSpecsService : IMonoSpecsService
{
    private const string DefaultMonoSpecsVersion = "1.0";
    private const string DefaultRepoDirectory = "repos";
    private readonly MonoSpecsConfigParser _configParser;
    private readonly RepositoryScanner _repositoryScanner;
    private readonly IMemoryCache _cache;
    private readonly ILogger<MonoSpecsService> _logger;
    private readonly ISerializer _serializer;

    public MonoSpecsService(MonoSpecsConfigParser configParser,
        RepositoryScanner repositoryScanner,
        IMemoryCache cache,
        ILogger<MonoSpecsService> logger)
    {
        _configParser = configParser;
        _repositoryScanner = repositoryScanner;
        _cache = cache;
        _logger = logger;
        // This serializer writes every config file. Null properties are left out, sequence items
        // are indented under their key, and scalars go through the custom converter.
        _serializer = new SerializerBuilder()
            .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
            .WithIndentedSequences()
            .WithTypeConverter(new MonoSpecsYamlScalarConverter())
            .Build();
    }

    /// <summary>
    /// 获取项目的 MonoSpecs 配置
    /// </summary>
    public async Task<MonoSpecsConfigDto> GetConfigAsync(string projectPath)
    {
        var cacheKey = GetConfigCacheKey(projectPath);
        var gate = GetConfigCacheGate(cacheKey);

        await gate.WaitAsync();
        try
        {
            return await GetConfigCoreAsync(projectPath);
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<MonoSpecsConfigDto> GetConfigCoreAsync(string projectPath)
    {
        var cacheKey = GetConfigCacheKey(projectPath);

        // A cache hit returns the same object instance every time, which is why repository lists
        // are cloned before they are edited.
        if (_cache.TryGetValue(cacheKey, out MonoSpecsConfigDto? cachedConfig) && cachedConfig != null)
        {
            return cachedConfig;
        }

        MonoSpecsConfigDto config;
        try
        {
            config = await LoadConfigUncachedAsync(projectPath);
        }
        catch (MonoSpecsConfigNotFoundException)
        {
            throw;
        }
        catch (MonoSpecsConfigInvalidException)
        {
            throw;
        }
        catch (Exception exception)
        {
            throw new MonoSpecsConfigInvalidException(
                $"Invalid MonoSpecs configuration at path: {projectPath}",
                exception);
        }

        // Any config that loads is cached, even one not flagged as MonoSpecs.
        PublishConfigCache(cacheKey, config);
        return config;
    }

    private async Task<MonoSpecsConfigDto> LoadConfigUncachedAsync(string projectPath)
    {
        try
        {
            // A missing file becomes not-found, and argument, YAML or invalid-data errors become
            // invalid. Other exceptions propagate unchanged, which the reload path relies on.
            return await _configParser.LoadConfigAsync(projectPath);
        }
        catch (FileNotFoundException exception)
        {
            throw new MonoSpecsConfigNotFoundException(
                $"MonoSpecs configuration not found at path: {projectPath}",
                exception);
        }
        catch (Exception exception) when (
            exception is ArgumentException ||
            exception is YamlDotNet.Core.YamlException ||
            exception is InvalidDataException)
        {
            throw new MonoSpecsConfigInvalidException(
                $"Invalid MonoSpecs configuration at path: {projectPath}",
                exception);
        }
    }

}
