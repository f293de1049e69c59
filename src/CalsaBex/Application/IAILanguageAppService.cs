/*
 * Declares asynchronous operations that set and read an AI language, read the last known interface
 * language, and read an effective AI language.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

public interface IAILanguageAppService
{
    Task SetAILanguageAsync(string language, string? currentInterfaceLanguage = null);
    Task<string> GetAILanguageAsync();
    Task<string> GetLastKnownInterfaceLanguageAsync();
    Task<string> GetEffectiveAILanguageAsync();
}
