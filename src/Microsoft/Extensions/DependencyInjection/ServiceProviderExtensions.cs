/*
 * Runs a delegate against services resolved from a fresh async DI scope wrapped in an ABP unit of
 * work. The RunInUoWAsync overloads begin the unit of work with requiresNew and complete it once
 * the delegate succeeds. If the delegate throws, they roll it back and rethrow. QueryAsync begins
 * one with default options and returns the delegate's result without completing it. In every
 * overload the unit of work is disposed before the scope, which is disposed in finally whether the
 * work succeeded or not.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Uow;
using System;
using System.Threading.Tasks;

namespace Microsoft.Extensions.DependencyInjection;

public static class ServiceProviderExtensions
{
    public static async Task RunInUoWAsync(
        this IServiceProvider provider,
        Func<IServiceProvider, Task> func)
    {
        var scope = provider.CreateAsyncScope();
        try
        {
            var uowManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            // requiresNew gives this call its own unit of work, so its commit or rollback does not
            // depend on any unit of work already active in the caller.
            using var uow = uowManager.Begin(requiresNew: true);
            try
            {
                await func(scope.ServiceProvider);
                await uow.CompleteAsync();
            }
            catch
            {
                // Rollback runs before the rethrow so the original exception reaches the caller,
                // but if rollback itself throws, that exception replaces it.
                await uow.RollbackAsync();
                throw;
            }
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }
    public static async Task RunInUoWAsync<TService>( this IServiceProvider provider, Func<TService, Task> func)
    {
        var scope = provider.CreateAsyncScope();
        try
        {
            var uowManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            using var uow = uowManager.Begin(requiresNew: true);
            try
            {
                await func(scope.ServiceProvider.GetRequiredService<TService>());
                await uow.CompleteAsync();
            }
            catch
            {
                await uow.RollbackAsync();
                throw;
            }
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }

    public static Task<TResult> RunInUoWAsync<TService, TResult>(
        this IServiceProvider provider,
        Func<TService, Task<TResult>> func)
    {
        // Resolves by the generic type itself, while the Type overload below lets a caller resolve
        // a different registration and cast it to TService.
        return RunInUoWAsync(provider, typeof(TService), func);
    }

    public static async Task<TResult> RunInUoWAsync<TService, TResult>(
        this IServiceProvider provider,
        Type serviceType,
        Func<TService, Task<TResult>> func)
    {
        var scope = provider.CreateAsyncScope();
        try
        {
            var uowManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            using var uow = uowManager.Begin(requiresNew: true);
            try
            {
                // The resolved instance is cast to TService, so a serviceType whose registration
                // isn't assignable throws InvalidCastException, which is rolled back like any
                // other failure.
                var r = await func((TService) scope.ServiceProvider.GetRequiredService(serviceType));
                await uow.CompleteAsync();
                return r;
            }
            catch
            {
                await uow.RollbackAsync();
                throw;
            }
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }

    public static Task<T> QueryAsync<TService, T>(
        this IServiceProvider provider,
        Func<TService, Task<T>> func)
    {
        return QueryAsync(provider, typeof(TService), func);
    }

    public static async Task<T> QueryAsync<TService, T>(
        this IServiceProvider provider,
        Type serviceType,
        Func<TService, Task<T>> func)
    {
        var scope = provider.CreateAsyncScope();
        try
        {
            var uowManager = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>();
            // There is no requiresNew and no CompleteAsync here: the result is returned and the
            // unit of work is disposed when the try block ends.
            using var uow = uowManager.Begin();
            return await func((TService) scope.ServiceProvider.GetRequiredService(serviceType));
        }
        finally
        {
            await scope.DisposeAsync();
        }
    }
}
