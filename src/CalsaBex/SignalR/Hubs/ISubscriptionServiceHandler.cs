/*
 * Runs a caller-supplied operation against an ISubscriptionDomainService, given the hub's caller
 * context, typed clients and group manager. The operation itself receives only the domain service.
 */
using Microsoft.AspNetCore.SignalR;
using CalsaBex.Models;
using System.Threading.Tasks;

namespace CalsaBex.SignalR.Hubs
{
    public interface ISubscriptionServiceHandler
    {
        Task InvokeAsync(
            HubCallerContext context,
            IHubClients<IMessageClient> clients,
            IGroupManager groups,
            Func<ISubscriptionDomainService, Task> operation);

        /// <summary>
        /// Same as the first overload, but hands the operation's TResult back to the caller.
        /// </summary>
        Task<TResult> InvokeAsync<TResult>(
            HubCallerContext context,
            IHubClients<IMessageClient> clients,
            IGroupManager groups,
            Func<ISubscriptionDomainService, Task<TResult>> operation);

        /// <summary>
        /// Also takes a debounceCatalog string and, like the first overload, returns no result.
        /// </summary>
        Task DebounceInvokeAsync(
            HubCallerContext context,
            IHubClients<IMessageClient> clients,
            IGroupManager groups,
            Func<ISubscriptionDomainService, Task> operation,
            string debounceCatalog);
    }
}
