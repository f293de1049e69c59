/*
 * Runs add-on assemblies in a collectible load context so they can be unloaded later. Load tries
 * four sources in order. The contract assembly comes from the host's own copy. Other names go to
 * the add-on's dependency resolver, then to a same-named .dll in the add-on directory. System,
 * Microsoft, netstandard and mscorlib names are left to the default context, and any other name
 * throws. Native libraries load only through the resolver.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace CalsaBex.Dlc;

internal sealed class DlcAssemblyLoadContext : AssemblyLoadContext
{
    private readonly string            _assemblyDirectory;
    private readonly AssemblyDependencyResolver _dependencyResolver;
    /// <summary>
    /// Taken from the assembly that defines IPCodeDlc; the literal is used only when that name is
    /// null.
    /// </summary>
    private static readonly string     ContractAssemblyName =
        typeof(IPCodeDlc).Assembly.GetName().Name ?? "CalsaBex.Dlc";

    public DlcAssemblyLoadContext(string assemblyDirectory, string mainAssemblyPath)
        : base(isCollectible: true)
    {
        _assemblyDirectory  = assemblyDirectory;
        // The resolver takes the add-on's main assembly path and reads its .deps.json beside it.
        _dependencyResolver = new AssemblyDependencyResolver(mainAssemblyPath);
    }

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        // Handing back the host's copy keeps IPCodeDlc one type for host and add-on, so add-on
        // types can be cast to it; a second load here would make a distinct, incompatible type.
        if (string.Equals(assemblyName.Name, ContractAssemblyName, StringComparison.Ordinal))
            return typeof(IPCodeDlc).Assembly;

        var resolvedPath = _dependencyResolver.ResolveAssemblyToPath(assemblyName);
        if (resolvedPath is not null)
            return LoadFromAssemblyPath(resolvedPath);

        // For example, directory "/dlc/x" and name "Foo" probe "/dlc/x/Foo.dll".
        var directPath = Path.Combine(_assemblyDirectory, assemblyName.Name + ".dll");
        if (File.Exists(directPath))
            return LoadFromAssemblyPath(directPath);

        // Trust the host and other already-loaded frameworks for the default context instead
        // of requiring DLC-local copies of shared runtime assemblies.
        if (IsFrameworkAssembly(assemblyName.Name))
            return null;

        // The exception carries the last probed path.
        throw new FileNotFoundException(
            $"Assembly '{assemblyName.Name}' could not be resolved from DLC directory '{_assemblyDirectory}'.",
            directPath);
    }

    private static bool IsFrameworkAssembly(string? assemblyName)
    {
        if (string.IsNullOrWhiteSpace(assemblyName))
            return false;

        // Checks are ordinal and case-sensitive, so "SystemTools" counts as framework but
        // "system.io" does not.
        return assemblyName.StartsWith("System", StringComparison.Ordinal) ||
               assemblyName.StartsWith("Microsoft", StringComparison.Ordinal) ||
               string.Equals(assemblyName, "netstandard", StringComparison.Ordinal) ||
               string.Equals(assemblyName, "mscorlib", StringComparison.Ordinal);
    }

    protected override nint LoadUnmanagedDll(string unmanagedDllName)
    {
        var resolvedPath = _dependencyResolver.ResolveUnmanagedDllToPath(unmanagedDllName);
        // Zero leaves the library to the runtime's default probing.
        return resolvedPath is not null ? LoadUnmanagedDllFromPath(resolvedPath) : nint.Zero;
    }
}
