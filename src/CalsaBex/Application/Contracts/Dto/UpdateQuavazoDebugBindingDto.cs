/*
 * Request carrying a hero id and a new balance, checked by model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto
{
    public sealed class UpdateQuavazoDebugBindingDto
    {
        /// <summary>
        /// Required also rejects an empty string, so the empty default fails validation until an id
        /// is set.
        /// </summary>
        [Required]
        [StringLength(128)]
        public string HeroId { get; set; } = string.Empty;
        public long Balance { get; set; }
    }
}
