/*
 * Once base startup has run, the EmbeddedResources resolver is hooked to AssemblyResolve, so
 * assembly loads that fail in this domain after startup reach it.
 */
using System;
using System.Windows;
using General;

namespace GalleLix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppDomain.CurrentDomain.AssemblyResolve += EmbeddedResources.CurrentDomain_AssemblyResolve;
        }
    }
}
