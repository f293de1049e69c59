/*
 * Declares a synchronous string transform of an API key and its reverse.
 */
namespace CalsaBex.Application;

public interface ISteamCredentialProtector
{
    string Protect(string apiKey);
    string Unprotect(string protectedApiKey);
}
