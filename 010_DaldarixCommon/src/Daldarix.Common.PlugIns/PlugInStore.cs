using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.PlugIns
{
    /// <summary>
    /// The process-wide registry of loaded plug-ins.
    /// A plug-in is an assembly, named directly or by a descriptor: a <c>*.bplugin</c> file,
    /// <c>&lt;Plugin Name="friendly name"&gt;&lt;Assembly&gt;file.dll&lt;/Assembly&gt;&lt;/Plugin&gt;</c>, whose
    /// assembly paths are relative to the descriptor. A folder (such as <c>X.plugin</c>) stands for the
    /// descriptors in it. Loading registers the public concrete classes of the assembly that implement the
    /// contract asked for (every such class when no contract is given).
    /// </summary>
    public static class PlugInStore
    {
        private static readonly ILog Logger = LogManager.GetLogger("PlugInStore");
        private static readonly object Sync = new object();
        private static readonly List<PlugInToken> Loaded = new List<PlugInToken>();

        /// <summary>
        /// Loads the plug-in at the path and registers its classes that implement the contract.
        /// </summary>
        /// <param name="path">A descriptor, an assembly or a folder of descriptors.</param>
        /// <param name="silent">When true a failure is logged and answered with false; otherwise it throws.</param>
        /// <param name="contract">The type the registered classes implement, or null for every class.</param>
        /// <returns>True when at least one class of the plug-in is registered.</returns>
        public static bool LoadSinglePlugin(string path, bool silent, Type contract)
        {
            try
            {
                var found = false;
                foreach (var entry in ResolveAssemblies(path))
                {
                    var assembly = Assembly.LoadFrom(entry.Key);
                    found |= Register(assembly, entry.Value, contract);
                }
                Logger.Info((found ? "Loaded plug-in " : "No plug-in class found in ") + path);
                return found;
            }
            catch (Exception ex)
            {
                if (!silent)
                    throw;
                Logger.Warn("Could not load plug-in " + path + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Every registered plug-in whose class implements the contract.
        /// </summary>
        public static IEnumerable<PlugInToken> GetLoadedPlugins(Type contract)
        {
            lock (Sync)
            {
                return Loaded.Where(t => contract == null || contract.IsAssignableFrom(t.Type)).ToList();
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> ResolveAssemblies(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("No plug-in path given.");

            if (Directory.Exists(path))
                return Directory.GetFiles(path, "*.bplugin").SelectMany(ReadDescriptor).ToList();

            if (!File.Exists(path))
                throw new FileNotFoundException("Plug-in not found.", path);

            if (string.Equals(Path.GetExtension(path), ".bplugin", StringComparison.OrdinalIgnoreCase))
                return ReadDescriptor(path);

            return new[] { new KeyValuePair<string, string>(Path.GetFullPath(path), null) };
        }

        private static IEnumerable<KeyValuePair<string, string>> ReadDescriptor(string descriptorPath)
        {
            var root = XDocument.Load(descriptorPath).Root;
            var name = (string)root.Attribute("Name");
            var folder = Path.GetDirectoryName(Path.GetFullPath(descriptorPath));
            return root.Elements("Assembly")
                .Select(a => new KeyValuePair<string, string>(Path.GetFullPath(Path.Combine(folder, a.Value.Trim())), name))
                .ToList();
        }

        private static bool Register(Assembly assembly, string friendlyName, Type contract)
        {
            var found = false;
            lock (Sync)
            {
                foreach (var type in assembly.GetExportedTypes())
                {
                    if (!type.IsClass || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                        continue;
                    if (contract != null && !contract.IsAssignableFrom(type))
                        continue;

                    found = true;
                    if (Loaded.All(t => t.Type != type))
                        Loaded.Add(new PlugInToken(type, friendlyName ?? type.Name));
                }
            }
            return found;
        }
    }
}
