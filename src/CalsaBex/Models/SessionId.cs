/*
 * Wraps a session identifier as a Vogen value object that accepts only GUID text, with conversions
 * for Newtonsoft JSON, EF Core, Orleans and MessagePack; the New methods produce the hyphenated
 * "D" form.
 */
using Vogen;

namespace CalsaBex.Models;

[ValueObject<string>(conversions: Conversions.NewtonsoftJson | Conversions.Default | Conversions.EfCoreValueConverter | Conversions.Orleans | Conversions.MessagePack)]
public readonly partial struct SessionId
{
    public static readonly SessionId Empty = new(Guid.Empty.ToString("D"));

    private static Validation Validate(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return Validation.Invalid("SessionId cannot be empty");
        }

        // Any text Guid.TryParse accepts passes, so stored values need not be in "D" form;
        // NormalizeInput returns input unchanged.
        if (!Guid.TryParse(value, out _))
        {
            return Validation.Invalid("SessionId must be a valid GUID");
        }

        return Validation.Ok;
    }

    public static SessionId New()
    {
        return From(Guid.NewGuid().ToString("D"));
    }

    public static SessionId New(Guid guid)
    {
        return From(guid.ToString("D"));
    }

    public override string ToString()
    {
        return Value;
    }

    private static string NormalizeInput(string input)
    {
        return input;
    }
}
