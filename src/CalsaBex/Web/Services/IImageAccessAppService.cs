/*
 * Checks image access for a session and an optional current user id.
 */
using System;
using System.Threading.Tasks;

namespace CalsaBex.Web.Services;

public interface IImageAccessAppService
{
    Task EnsureAccessAsync(string sessionId, bool allowMissingDraft, Guid? currentUserId);
}
