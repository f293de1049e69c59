/*
 * Declares a data holder pairing a name with a list of repository configurations, and three
 * exception types for a missing configuration, an invalid configuration and a missing repository;
 * each exception offers the usual empty, message and message-with-inner-exception constructors.
 */
using System.Data.Common;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

// ReSharper disable InconsistentNaming

namespace CalsaBex.ClaudeHelper.Services;

public class MonoSpecsConfigForServiceDto
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so callers can enumerate or add without a null check unless
    /// something assigns null.
    /// </summary>
    public List<RepositoryConfigDto> Repositories { get; set; } = new();
}

public class MonoSpecsConfigNotFoundException : Exception
{
    public MonoSpecsConfigNotFoundException() { }
    public MonoSpecsConfigNotFoundException(string message) : base(message) { }
    public MonoSpecsConfigNotFoundException(string message, Exception innerException) : base(message, innerException) { }
}

public class MonoSpecsConfigInvalidException : Exception
{
    public MonoSpecsConfigInvalidException() { }
    public MonoSpecsConfigInvalidException(string message) : base(message) { }
    public MonoSpecsConfigInvalidException(string message, Exception innerException) : base(message, innerException) { }
}

public class MonoSpecsRepositoryNotFoundException : Exception
{
    public MonoSpecsRepositoryNotFoundException() { }
    public MonoSpecsRepositoryNotFoundException(string message) : base(message) { }
    public MonoSpecsRepositoryNotFoundException(string message, Exception innerException) : base(message, innerException) { }
}
