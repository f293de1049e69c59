/*
 * Defines Orleans-serializable DTOs for a user's planning direction and its options, plus
 * extension methods that convert between them and the PlanningDirection entity. Both conversions
 * copy Applied and AppliedAt directly. They rebuild Options as a new list of new option objects,
 * and a null list stays null rather than becoming empty.
 */
using System.Collections.Generic;
using System.Linq;
using Orleans;
using CalsaBex.ModelNs;

namespace CalsaBex.Application.Contracts.Dto
{
    /// <summary>
    /// Représente une option directionnelle optionnelle du profil Planning de l'utilisateur.
    /// </summary>
    [GenerateSerializer, Alias("CalsaBex.Application.Contracts.Dto.PlanningDirectionOptionDto")]
    public class PlanningDirectionOptionDto
    {
        /// <summary>
        /// Id numbers name members in the Orleans wire format, so they must stay stable once data
        /// has been serialized. The default! initializer satisfies the non-nullable type, but Id is
        /// still null until assigned.
        /// </summary>
        [Id(0)]
        public string Id { get; set; } = default!;

        [Id(1)]
        public string? AligneAvec { get; set; }
    }

    /// <summary>
    /// Représente le champ dénormalisé User.PlanningDirection.
    /// </summary>
    [GenerateSerializer, Alias("CalsaBex.Application.Contracts.Dto.PlanningDirectionDto")]
    public class PlanningDirectionDto
    {
        [Id(0)]
        public bool Applied { get; set; }

        [Id(1)]
        public string? AppliedAt { get; set; }

        [Id(2)]
        public List<PlanningDirectionOptionDto>? Options { get; set; }
    }

    /// <summary>
    /// Projection de l'entité <see cref="CalsaBex.ModelNs.PlanningDirection"/>.
    /// </summary>
    public static class PlanningDirectionMapper
    {
        /// <summary>
        /// A null entity yields a null DTO, so callers must handle a null result.
        /// </summary>
        public static PlanningDirectionDto? ToDto(this PlanningDirection? entity)
        {
            if (entity is null) return null;

            return new PlanningDirectionDto
            {
                Applied = entity.Applied,
                AppliedAt = entity.AppliedAt,
                Options = entity.Options?
                    .Select(o => new PlanningDirectionOptionDto
                    {
                        Id = o.Id,
                        AligneAvec = o.AligneAvec
                    }).ToList()
            };
        }

        /// <summary>
        /// Unlike ToDto, this method has no null check: calling it on a null DTO throws a
        /// NullReferenceException when dto.Applied is read.
        /// </summary>
        public static PlanningDirection ToEntity(this PlanningDirectionDto dto)
        {
            return new PlanningDirection
            {
                Applied = dto.Applied,
                AppliedAt = dto.AppliedAt,
                Options = dto.Options?
                    .Select(o => new PlanningDirectionOption
                    {
                        Id = o.Id,
                        AligneAvec = o.AligneAvec
                    }).ToList()
            };
        }
    }
}
