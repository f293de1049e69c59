/*
 * Sets SupportsImage to true in place on every model of a hero settings message. That covers the
 * top-level Models list and each branch's system default and custom items. It does this for both
 * the Hero V1 and the Platform V1 settings types.
 */
#pragma warning disable CS1591
using Microsoft.Extensions.Logging;
using GrpcContracts = CalsaBex.HttpApi.GrpcContracts.Hero.V1;

namespace CalsaBex.Web.GrpcServices.Hero;

internal static class HeroModelGrpcCompatibility
{
    public static void Apply(GrpcContracts.HeroSystemSettingsDto settings)
    {
        foreach (var m in settings.Models) m.SupportsImage=true;
        foreach (var branch in settings.ModelBranches)
        {
            foreach (var m in branch.SystemDefaultItems) m.SupportsImage=true;
            foreach (var m in branch.CustomItems) m.SupportsImage=true;
        }
    }
    /// <summary>
    /// A result without Settings is left untouched instead of failing.
    /// </summary>
    public static void Apply(GrpcContracts.UpdateHeroModelResultDto result)
    {
        if (result.Settings!= null) Apply(result.Settings);
    }
    /// <summary>
    /// The Platform V1 settings are a separate generated type with the same fields, so they need
    /// their own copy of the loop rather than sharing the Hero V1 overload.
    /// </summary>
    public static void Apply(CalsaBex.HttpApi.GrpcContracts.Platform.V1.HeroSystemSettingsDto settings)
    {
        foreach (var m in settings.Models) m.SupportsImage=true;
        foreach (var branch in settings.ModelBranches)
        {
            foreach (var m in branch.SystemDefaultItems) m.SupportsImage=true;
            foreach (var m in branch.CustomItems) m.SupportsImage=true;
        }
    }
}
