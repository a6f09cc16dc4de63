using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using WMM.Tapioca;
using WMM.Tapioca.Instance;
using WMM.Tapioca.Utilities;
using Xunit;

// The graphs share DiagramGraphs' static document and fixed file names, and the log is one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TapiocaWpf.Tests
{
    /// <summary>
    /// Opens tests/data as MainWindow does, with Documents in a folder of its own,
    /// and keeps the library's log in memory.
    /// </summary>
    internal static class TestTaxonomy
    {
        private static readonly MemoryAppender log = new MemoryAppender();

        static TestTaxonomy()
        {
            string home = Path.Combine(Path.GetTempPath(), "tapioca-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("HOME", home);
            // Documents is $HOME/Documents here, and GetFolderPath names it only once it exists.
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Tapioca"));
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(DTS).Assembly), log);
        }

        internal static string Data(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "data", name);
        }

        internal static InstanceDocument OpenInstance(string name)
        {
            XmlCachingResolver resolver = new XmlCachingResolver(true);
            XbrlDocument doc = new XbrlDocument(null, Data(name), string.Empty, string.Empty, resolver);
            return new InstanceDocument(doc, resolver);
        }

        /// <summary>
        /// A file in Documents\Tapioca, the path built as MainWindow and DiagramGraphs build it.
        /// </summary>
        internal static string TapiocaFile(string name)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Tapioca\" + name;
        }

        internal static string Report(string name)
        {
            return File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Tapioca", name));
        }

        /// <summary>
        /// The errors logged since the last call.
        /// </summary>
        internal static string[] LoggedErrors()
        {
            return log.PopAllEvents().Where(e => e.Level >= Level.Error).Select(e => e.RenderedMessage).ToArray();
        }
    }
}
