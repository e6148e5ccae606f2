/*
 * Finds, instantiates and runs one plugin class from a plugin assembly. RunAsync rewrites the
 * recommendation's ConfigJson, then hands Load and the plugin's RunAsync to StaTaskRunner so both
 * run on an STA thread. Load keeps a PluginDependencyResolver registered for the plugin's folder
 * while the assembly loads and the class is created, picks one class through FindPluginType and
 * checks its API version. The resolver returns the host's contract assembly or a same-named DLL
 * from that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UninstallRec.Plugin.Abstractions;
using UninstallRec.Utils;

namespace UninstallRec.Plugins
{
    public static class PluginLoader
    {
        /// <summary>
        /// Writes the installer fields into the recommendation's ConfigJson, then loads and runs the
        /// plugin on an STA thread; the task carries the plugin's result or its exception.
        /// </summary>
        public static Task<bool> RunAsync(string pluginDllPath, PluginRecommendationInfo recommendation, string pluginCode = null, CancellationToken cancellationToken = default)
        {
            PluginConfigUtils.MergeInstallerFieldsIntoConfigJson(recommendation);
            // Load runs inside the lambda, so loading and construction happen on the STA thread;
            // when the caller is already STA, a Load exception is thrown directly instead of
            // through the task.
            return StaTaskRunner.RunAsync(() => Load(pluginDllPath, pluginCode).RunAsync(recommendation, cancellationToken));
        }

        public static IUninstallRecPlugin Load(string pluginDllPath, string pluginCode = null)
        {
            if (string.IsNullOrWhiteSpace(pluginDllPath))
            {
                throw new ArgumentException("Plugin dll path cannot be empty.", nameof(pluginDllPath));
            }

            string fullPath = Path.GetFullPath(pluginDllPath);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("Plugin dll does not exist.", fullPath);
            }

            // The resolver covers lookups made while the assembly loads, its types are listed and
            // the plugin is built, and is unhooked when the block exits, including on a throw.
            using (PluginDependencyResolver.Register(Path.GetDirectoryName(fullPath)))
            {
                var assembly = Assembly.LoadFrom(fullPath);
                Type pluginType = FindPluginType(assembly, pluginCode);

                // Needs a public parameterless constructor; an exception from the constructor
                // reaches the caller wrapped in TargetInvocationException.
                var plugin = (IUninstallRecPlugin)Activator.CreateInstance(pluginType);

                // The version string comes from the new instance, so its getter runs before the
                // check; a null version shows as empty in the message.
                if (!PluginApiVersions.IsSupported(plugin.PluginApiVersion))
                {
                    throw new NotSupportedException("Unsupported plugin api version: " + (plugin.PluginApiVersion ?? string.Empty));
                }

                return plugin;
            }
        }

        /// <summary>
        /// Keeps concrete classes implementing IUninstallRecPlugin, then, if pluginCode is given,
        /// only those whose attribute code matches ignoring case. Exactly one must remain: classes
        /// A and B with no code throws asking for pluginCode; code "x" matching only B returns B.
        /// </summary>
        private static Type FindPluginType(Assembly assembly, string pluginCode)
        {
            var candidates = GetLoadableTypes(assembly)
                .Where(type => type != null && typeof(IUninstallRecPlugin).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                .ToList();

            if (!string.IsNullOrWhiteSpace(pluginCode))
            {
                candidates = candidates
                    .Where(type =>
                    {
                        // Inherit is false, so a class whose only attribute sits on a base class
                        // is filtered out.
                        var attribute = type
                            .GetCustomAttributes(typeof(UninstallRecPluginAttribute), false)
                            .OfType<UninstallRecPluginAttribute>()
                            .FirstOrDefault();

                        return attribute != null &&
                               string.Equals(attribute.PluginCode, pluginCode, StringComparison.OrdinalIgnoreCase);
                    })
                    .ToList();
            }

            if (candidates.Count == 0)
            {
                throw new InvalidOperationException(
                    string.IsNullOrWhiteSpace(pluginCode)
                        ? "No IUninstallRecPlugin implementation was found in plugin assembly."
                        : "No IUninstallRecPlugin implementation was found for plugin code: " + pluginCode);
            }

            if (candidates.Count > 1)
            {
                throw new InvalidOperationException("Multiple IUninstallRecPlugin implementations were found. Please specify pluginCode.");
            }

            return candidates[0];
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // If some types fail to load, the ones that did load are still searched; failed
                // entries are null in ex.Types and are dropped.
                return ex.Types.Where(type => type != null);
            }
        }
    }

    internal sealed class PluginDependencyResolver : IDisposable
    {
        private readonly string _pluginDirectory;

        private PluginDependencyResolver(string pluginDirectory)
        {
            _pluginDirectory = pluginDirectory;
        }

        public static PluginDependencyResolver Register(string pluginDirectory)
        {
            var resolver = new PluginDependencyResolver(pluginDirectory);
            AppDomain.CurrentDomain.AssemblyResolve += resolver.ResolveNetFrameworkAssembly;
            return resolver;
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= ResolveNetFrameworkAssembly;
        }

        private Assembly ResolveNetFrameworkAssembly(object sender, ResolveEventArgs args)
        {
            return ResolveAssembly(new AssemblyName(args.Name));
        }

        private Assembly ResolveAssembly(AssemblyName assemblyName)
        {
            if (assemblyName == null)
            {
                return null;
            }

            var coreAssembly = typeof(IUninstallRecPlugin).Assembly;
            var coreName = coreAssembly.GetName();
            // A request for the contract assembly by simple name gets the host's loaded copy
            // whatever version it asks for, so plugin and host share one interface type and the
            // cast in Load works.
            if (string.Equals(assemblyName.Name, coreName.Name, StringComparison.OrdinalIgnoreCase))
            {
                return coreAssembly;
            }

            if (string.IsNullOrWhiteSpace(_pluginDirectory))
            {
                return null;
            }

            // Only the simple name plus .dll in the plugin directory is tried; version and culture
            // in the request are not checked.
            var candidate = Path.Combine(_pluginDirectory, assemblyName.Name + ".dll");
            return File.Exists(candidate)
                ? Assembly.LoadFrom(candidate)
                : null;
        }
    }
}
