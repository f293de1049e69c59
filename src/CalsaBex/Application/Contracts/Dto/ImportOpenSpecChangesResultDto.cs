/*
 * Collects the entries of an OpenSpec change import; the list starts empty.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ImportOpenSpecChangesResultDto
{
    [Id(0)] public List<ImportOpenSpecChangeEntryDto> Results { get; set; } = [];
}
