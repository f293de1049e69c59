using System.Security.Cryptography;
using CalsaBex.Application.Services;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Configuration;

namespace CalsaBex.Application;

/// <summary>
/// Encrypts the stored Steam Web API key with ASP.NET Core data protection. The key ring lives in
/// the active save's config folder, so a protected key only opens on the machine and save that
/// wrote it.
/// </summary>
public sealed class SteamCredentialProtector : ISteamCredentialProtector
{
    private const string Purpose = "Steam.WebApiKey";

    private readonly Lazy<IDataProtector> _protector;

    public SteamCredentialProtector(IConfiguration configuration)
    {
        _protector = new Lazy<IDataProtector>(() =>
        {
            var keysDirectory = SaveLayoutResolver.Resolve(configuration).ResolveConfigPath("data-protection-keys");
            return DataProtectionProvider.Create(new DirectoryInfo(keysDirectory)).CreateProtector(Purpose);
        });
    }

    public string Protect(string apiKey)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiKey);
        return _protector.Value.Protect(apiKey.Trim());
    }

    /// <summary>
    /// A value that this key ring did not write cannot be opened.
    /// </summary>
    public string Unprotect(string protectedApiKey)
    {
        try
        {
            return _protector.Value.Unprotect(protectedApiKey);
        }
        catch (CryptographicException exception)
        {
            throw new SteamWebApiException(SteamErrorCodes.ConfigIncomplete, "The stored Steam API key cannot be decrypted on this machine.", exception);
        }
    }
}
