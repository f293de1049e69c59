/*
 * Sealed data holder with the same hero id, name, optional icon and balance fields, so it cannot
 * be subclassed.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto
{
    public sealed class QuavazoDebugBindingDto
    {
        public string HeroId { get; set; } = string.Empty;
        public string HeroName { get; set; } = string.Empty;
        public string? HeroIcon { get; set; }
        public long Balance { get; set; }
    }
}
