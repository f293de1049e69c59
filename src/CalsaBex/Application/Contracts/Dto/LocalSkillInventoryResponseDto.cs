/*
 * The list of local skills on this machine, stamped with the UTC time the inventory was generated.
 */
using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class LocalSkillInventoryResponseDto
{
    [Id(0)] public DateTime GeneratedAtUtc { get; set; }
    [Id(1)] public List<LocalSkillItemDto> Items { get; set; } = [];
}
