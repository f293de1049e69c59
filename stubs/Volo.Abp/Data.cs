// Stand-in for the Volo.Abp.Data package, which the registry does not serve.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Modularity;

namespace Volo.Abp.Data
{
    public class AbpDataModule : AbpModule
    {
        /// <summary>Every registered seed contributor is listed, so the data seeder runs them all.</summary>
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            var contributors = new List<Type>();
            context.Services.OnRegistered(registration =>
            {
                if (typeof(IDataSeedContributor).IsAssignableFrom(registration.ImplementationType) && !contributors.Contains(registration.ImplementationType))
                {
                    contributors.Add(registration.ImplementationType);
                }
            });
            context.Services.Configure<AbpDataSeedOptions>(options => options.Contributors.AddRange(contributors));
        }

        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.TryAddTransient<IDataSeeder, DataSeeder>();
        }
    }

    [Serializable]
    public class ExtraPropertyDictionary : Dictionary<string, object?>
    {
        public ExtraPropertyDictionary()
        {
        }

        public ExtraPropertyDictionary(IDictionary<string, object?> dictionary)
            : base(dictionary)
        {
        }
    }

    public interface IHasExtraProperties
    {
        ExtraPropertyDictionary ExtraProperties { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ConnectionStringNameAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }
}

namespace Volo.Abp.Data
{
    public class AbpDbConcurrencyException : AbpException
    {
        public AbpDbConcurrencyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
