/*
 * Wraps the unlinked open spec changes in one response; the list starts empty.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UnlinkedOpenSpecChangesListResponseDto
{
    [Id(0)] public List<UnlinkedOpenSpecChangeDto> Changes { get; set; } = [];
}
