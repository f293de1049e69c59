/*
 * Declares an ABP module class that adds no configuration or dependencies of its own.
 */
using Volo.Abp.Modularity;

namespace CalsaBex.Models;

public class ModelsModule : AbpModule {
}
