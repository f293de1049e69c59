/*
 * Plain settings object: the language preference starts null, and auto-injection starts enabled.
 */
namespace CalsaBex.Web.Configuration;

public class AIServiceConfiguration
{
    public string DefaultLanguagePreference { get; set; }
    public bool AutoInjectLanguagePreference { get; set; } = true;
}
