/*
 * Defines the error code string used for a project prompt conflict.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Services;

public static class ProjectPromptErrorCodes
{
    public const string Conflict = "PCode.ProjectPrompt.Conflict";
}
