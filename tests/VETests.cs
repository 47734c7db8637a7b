using System;
using System.IO;
using System.Threading;
using DravaRio;
using Xunit;

// The launching jobs hand their settings on through process-wide variables (VosVal, RunProcess),
// so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dravario.VOS.Tests
{
    /// <summary>A VE folder of its own for each test, with Data and S/WINDOWS inside.</summary>
    public abstract class VETests : IDisposable
    {
        protected readonly string VEPath = Path.Combine(Path.GetTempPath(), "dravario-" + Guid.NewGuid().ToString("N"));

        protected VETests()
        {
            Directory.CreateDirectory(Path.Combine(VEPath, "Data"));
            Directory.CreateDirectory(Path.Combine(VEPath, "S", "WINDOWS"));
        }

        protected string DataPath
        {
            get { return Path.Combine(VEPath, "Data"); }
        }

        protected VERuntimeInfo NewInfo(string hive)
        {
            VERuntimeInfo info = new VERuntimeInfo("DravaRioJob");
            info.VEGuid = Guid.NewGuid();
            info.AbsolutePath = VEPath;
            info.DesktopName = "DravaRioDesk";
            info.VEDataPath = DataPath;
            info.Node = new VENode(hive);
            return info;
        }

        /// <summary>Waits for a file that a started program writes, and reads it.</summary>
        protected static string WaitForFile(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            return File.ReadAllText(path);
        }

        public void Dispose()
        {
            Directory.Delete(VEPath, true);
        }
    }
}
