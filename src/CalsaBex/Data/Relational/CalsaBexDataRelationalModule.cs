/*
 * An empty ABP module class that adds no services or configuration of its own.
 */
using Volo.Abp.Modularity;

namespace CalsaBex.Data.Relational;

public class CalsaBexDataRelationalModule : AbpModule
{
}
