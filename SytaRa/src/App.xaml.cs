/*
 * Installs, as the WPF application starts, a fallback that lets the runtime load dependency
 * assemblies embedded as resources in the executable rather than from disk. The handler builds a
 * resource name from the entry point's namespace and the requested assembly's simple name. It
 * reads that resource into memory and loads it from the bytes. Only loads attempted after this
 * registration can use the fallback.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace SytaRa
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    { 
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Runs only for assemblies the runtime cannot find on disk. For namespace SytaRa and
            // Newtonsoft.Json it looks up "SytaRa.Dll.Newtonsoft.Json.dll".
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var executingAssembly = Assembly.GetEntryAssembly();
                var resourceName = string.Format("{0}.Dll.{1}.dll", executingAssembly.EntryPoint.DeclaringType.Namespace, new AssemblyName(args.Name).Name);
                try
                {
                    using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (resource == null)
                        {
                            // Returning null tells the runtime this handler has no match, so the
                            // usual load failure follows.
                            return null;

                        }

                        var buffer = new byte[resource.Length];
                        resource.Read(buffer, 0, buffer.Length);
                        return Assembly.Load(buffer);
                    }
                }
                catch (Exception ex)
                {
                    throw new FileLoadException(@"Cannot find embedded resource - "+ resourceName, ex);
                }
            };

        }
    }
}
