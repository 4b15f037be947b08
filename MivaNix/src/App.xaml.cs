/*
 * At startup the app hooks assembly resolution, so references that normal probing cannot find are
 * loaded from DLLs embedded as manifest resources.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using System.Reflection;

namespace MivaNix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The handler runs only after the runtime's own lookup fails for an assembly.
            AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs args)
            {
                Assembly thisAssembly = Assembly.GetEntryAssembly();
                string resourceName = String.Format(
                    "{0}.ExternalLibraries.{1}.dll",
                    thisAssembly.EntryPoint.DeclaringType.Namespace,
                    new AssemblyName(args.Name).Name
                    );
                // Names containing this text are refused before any resource lookup.
                if (resourceName.Contains("OptaneShellExt"))
                {
                    throw new FileLoadException("Cannot find embedded resource - " + resourceName);
                }
                try
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream == null)
                        {
                            // Not embedded (a satellite resource assembly, for one): the runtime
                            // goes on with its own lookup.
                            return null;
                        }
                        // The resource is copied into a buffer sized to the stream and loaded from
                        // memory.
                        byte[] assemblyData = new byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        return Assembly.Load(assemblyData);
                    }
                }
                catch (Exception ex)
                {
                    // Any lookup or load failure is rethrown with the original error kept as the
                    // inner exception.
                    throw new FileLoadException("Cannot find embedded resource - " + resourceName, ex);
                }

            };
        }
    }
}
