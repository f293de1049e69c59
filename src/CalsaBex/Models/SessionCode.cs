/*
 * Wraps a non-negative int as a Vogen value object with JSON, EF Core, Orleans and MessagePack
 * conversions; every code built through From, New or Next passes Validate first.
 */
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Vogen;

namespace CalsaBex.Models;

[ValueObject<int>(
    conversions: Conversions.NewtonsoftJson | Conversions.Default | Conversions.EfCoreValueConverter | Conversions.Orleans | Conversions.MessagePack,
    throws: typeof(ValueObjectValidationException))]
public readonly partial struct SessionCode
{
    private static Validation Validate(int value)
    {
        // Zero is accepted and only negatives fail, so From throws ValueObjectValidationException,
        // as the attribute sets.
        if (value < 0)
        {
            return Validation.Invalid("SessionCode cannot be negative");
        }
        return Validation.Ok;
    }

    public static SessionCode New(int value) => From(value);
    /// <summary>
    /// Goes through From, so the successor is validated too; for example, code 4 gives 5.
    /// </summary>
    public static SessionCode Next(SessionCode current) => From(current.Value + 1);
    public override string ToString() => Value.ToString();
}
