/*
 * Plain data holder that pairs a hero's id, name and optional icon with a balance.
 */
namespace CalsaBex.Application.Contracts.Dto
{
    public class QuavazoBindingDto
    {
        public string HeroId { get; set; } = string.Empty;
        public string HeroName { get; set; } = string.Empty;
        /// <summary>
        /// Only the icon may be null; the id and name default to empty strings.
        /// </summary>
        public string? HeroIcon { get; set; }
        public long Balance { get; set; }
    }
}
