/*
 * Wraps a list of session responses, empty by default.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionListResponseDto
{
    [Id(0)] public List<SessionResponseDto> Sessions { get; set; } = [];
}
