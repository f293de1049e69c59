namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The favorites of one catalog (and session scope), wrapped so the list maps onto a response
/// message.
/// </summary>
public class FavoriteListResponseDto
{
    public IReadOnlyList<FavoriteDto> Items { get; set; } = [];
}
