using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace General
{
    public static class EmbeddedResources
    {
        /// <summary>
        /// Loads a requested DLL from the entry assembly's resource whose name ends in "name.dll";
        /// null when there is none.
        /// </summary>
        public static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly entry = Assembly.GetEntryAssembly();
            string dllName = new AssemblyName(args.Name).Name + ".dll";
            string resourceName = entry?.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(dllName, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
                return null;

            using (Stream stream = entry.GetManifestResourceStream(resourceName))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return Assembly.Load(memory.ToArray());
            }
        }
    }
}
