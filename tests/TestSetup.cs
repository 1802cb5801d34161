using System;
using System.IO;

// Global and the stand-ins hold static state: xunit.runner.json runs the tests one at a time.

namespace Jalsaria.Tests
{
    /// <summary>Log4net from the tests' own configuration, and a fresh database for each test.</summary>
    public abstract class TestSetup
    {
        /// <summary>The test assembly's folder (tests run outside an AppDomain of their own).</summary>
        internal static readonly string Folder = Path.GetDirectoryName(typeof(TestSetup).Assembly.Location);

        static TestSetup()
        {
            log4net.GlobalContext.Properties["LogFolder"] = Path.Combine(Folder, "TestLog");
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Folder, "log4net.config")));
        }

        protected TestSetup()
        {
            string folder = Path.Combine(Path.GetTempPath(), "jalsaria-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Global.DatabasePath = Path.Combine(folder, "Jalsaria.db");
            Global.DatabaseBackPath = Path.Combine(folder, "Jalsaria_back.db");
        }
    }
}
