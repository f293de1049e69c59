using Vogen;

namespace CalsaBex.Models;

/// <summary>
/// Id of one executor run (cession) of a session; a session starts a new cession when its
/// executor restarts, so the two ids are kept apart.
/// </summary>
[ValueObject<string>(conversions: Conversions.NewtonsoftJson | Conversions.Default | Conversions.EfCoreValueConverter | Conversions.Orleans | Conversions.MessagePack)]
public readonly partial struct CessionId
{
    public static readonly CessionId Empty = new(Guid.Empty.ToString("D"));

    private static Validation Validate(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Validation.Invalid("CessionId cannot be empty");
        }

        if (!Guid.TryParse(value, out _))
        {
            return Validation.Invalid("CessionId must be a valid GUID");
        }

        return Validation.Ok;
    }

    public static CessionId New()
    {
        return From(Guid.NewGuid().ToString("D"));
    }

    public override string ToString()
    {
        return Value;
    }
}
