// Stand-in for the Volo.Abp.Data package, which the registry does not serve.
using Volo.Abp.Modularity;

namespace Volo.Abp.Data
{
    public class AbpDataModule : AbpModule
    {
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
