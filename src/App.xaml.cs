using System;
using System.IO;
using System.Windows;
using log4net;
using log4net.Config;

namespace TapiocaWpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Log4Net.config is read from the working directory and watched, so the level that the
        /// Settings dialog writes there is in force at once. The graphs and the reports are
        /// written to Documents\Tapioca, which has to exist.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            XmlConfigurator.ConfigureAndWatch(LogManager.GetRepository(typeof(App).Assembly), new FileInfo("Log4Net.config"));
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Tapioca"));
        }
    }
}
