using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: ZalneLia.Tests.NoFormsSynchronizationContext]

namespace ZalneLia.Tests
{
    /// <summary>
    /// Keeps Windows Forms from installing its synchronization context on the test thread when a control or dialog is
    /// made there: xunit's own awaits would then wait on a context that nobody runs once the test is over.
    /// </summary>
    public class NoFormsSynchronizationContextAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void Before(MethodInfo methodUnderTest)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }
    }

    /// <summary>
    /// The machine the tests run on: the SQL Server stand-in loaded with sample.sql, the settings pointing at it,
    /// and the folders a first start of the add-in makes under the (temporary) home folder.
    /// </summary>
    public static class TestEnvironment
    {
        static SqlServerStandIn.TdsServer server;

        public static string AppData
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalneLia"); }
        }

        /// <summary>
        /// Starts the server once, forgets the settings files of an earlier test and points the settings at the server.
        /// </summary>
        public static void Reset()
        {
            if (server == null)
            {
                server = new SqlServerStandIn.TdsServer(0, "zalnelia", "zalnelia");
                server.LoadScript(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.sql"));
                server.Start();
            }
            Directory.CreateDirectory(AppData);
            foreach (string file in new[] { "settings.txt", "Andresettings.txt", "Zalnelia_UserSettings.xml" })
                File.Delete(Path.Combine(AppData, file));
            var settings = ZalneLia.Properties.Settings.Default;
            // Under Mono, Reset before any setting was read leaves them all empty.
            settings.ServerName.ToString();
            settings.Reset();
            settings.ServerName = "127.0.0.1," + server.Port;
            settings.PrivateFolder = NewFolder("private");
            settings.SharedFolder = NewFolder("shared");
            settings.Save();
        }

        /// <summary>
        /// Runs a script of tables and procedures on the server, beside the sample database.
        /// </summary>
        public static void LoadScript(string script)
        {
            string path = Path.Combine(NewFolder("script"), "script.sql");
            File.WriteAllText(path, script);
            server.LoadScript(path);
        }

        /// <summary>
        /// A new empty folder under the temporary home folder.
        /// </summary>
        public static string NewFolder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "zalnelia-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Waits for the add-in's version check, which every ExcelApp starts on the same background worker.
        /// </summary>
        public static void WaitForBackground()
        {
            var worker = (BackgroundWorker)typeof(ExcelApp).GetField("_bw", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            DateTime end = DateTime.Now.AddSeconds(30);
            while (worker.IsBusy && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
