/*
 * Wraps a Guid in a Vogen value object that identifies a project. The attribute asks Vogen to
 * generate converters for Newtonsoft JSON, EF Core, Orleans and MessagePack. The global usings at
 * the top apply to the whole project.
 */
global using System.ComponentModel;
global using System.ComponentModel.DataAnnotations;
global using System.ComponentModel.DataAnnotations.Schema;
global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
global using System.Runtime.CompilerServices;
global using System.Text;
global using System.Text.Json;
global using System.Text.Json.Serialization;
global using Vogen;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;

namespace CalsaBex.Models;

/// <summary>
/// PCode 项目唯一标识符 (基于 Vogen)
/// </summary>
[ValueObject<Guid>(conversions: Conversions.NewtonsoftJson | Conversions.Default | Conversions.EfCoreValueConverter | Conversions.Orleans | Conversions.MessagePack)]
public partial struct ProjectId
{
    /// <summary>
    /// Built from Guid.Empty. This succeeds because Validate accepts every Guid.
    /// </summary>
    public static readonly ProjectId Empty = New(Guid.Empty);

    /// <summary>生成新的项目标识</summary>
    public static ProjectId New() => From(Guid.NewGuid());

    /// <summary>通过指定 Guid 生成</summary>
    public static ProjectId New(Guid guid) => From(guid);

    /// <inheritdoc/>
    public override string ToString() => $"{this.Value}";
    
    /// <summary>
    /// Returns the input unchanged, so From stores exactly the Guid it is given.
    /// </summary>
    private static Guid NormalizeInput(Guid input) => input;

    /// <summary>
    /// Accepts every Guid, including Guid.Empty. As a result, From and New never reject a value.
    /// </summary>
    private static Validation Validate(Guid input) =>
        Validation.Ok;

}
