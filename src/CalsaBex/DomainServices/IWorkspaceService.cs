/*
 * Declares async creation of a workspace for a session and project path, and its deletion by
 * session.
 */
using CalsaBex.Models;
using System.Threading.Tasks;

namespace CalsaBex.DomainServices
{
    public interface IWorkspaceService
    {
        Task CreateWorkspaceAsync(Session session, string projectPath);
        Task DeleteWorkspaceAsync(Session session);
    }
}
