/*
 * Deployment kinds; the zero default is Docker, not Unknown.
 */
namespace CalsaBex.Web.Startup;

public enum DeploymentType
{
    Docker,
    LocalDevelopment,
    DirectDeployment,
    Unknown
}
