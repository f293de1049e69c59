using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace CalsaBex.Data.EntityFrameworkCore;

public static class VogenEfConverterConventions
{
    /// <summary>
    /// Registers, for every value object of the assembly, the EF Core value converter that Vogen
    /// generates inside it (the nested EfCoreValueConverter class), so such properties map to their
    /// underlying primitive without per-property configuration.
    /// </summary>
    public static ModelConfigurationBuilder ApplyVogenEfConvertersFromAssembly(
        this ModelConfigurationBuilder configurationBuilder,
        Assembly assembly)
    {
        foreach (var valueObjectType in assembly.GetTypes())
        {
            var converterType = valueObjectType.GetNestedType("EfCoreValueConverter", BindingFlags.Public);
            if (converterType is null || !typeof(ValueConverter).IsAssignableFrom(converterType))
            {
                continue;
            }

            configurationBuilder.Properties(valueObjectType).HaveConversion(converterType);
        }

        return configurationBuilder;
    }
}
