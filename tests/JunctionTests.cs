/*
 * Checks VosManager's junction handling in the VE folder that VETests provides. Restoring a
 * junction list makes the folders that are missing, and deleting them removes just those.
 * Refreshing the VE's drives mirrors the host's drives as folders and writes a list of their
 * junctions. The junction launches leave VosVal and RunProcess at rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Dravario.VOS.Tests
{
    public class JunctionTests : VETests
    {
        [Fact]
        public void RestoreMakesOnlyMissingFoldersAndDeleteOldRemovesThem()
        {
            string host = Path.Combine(VEPath, "S", "host");
            Directory.CreateDirectory(Path.Combine(host, "C"));
            string list = Path.Combine(VEPath, "junctions.bin");
            // Three lines in UTF-16. C's folder already exists, and the middle line has no '/'
            // between the source and the link. That leaves D(Data) as the one folder the restore
            // should make and report.
            File.WriteAllText(list, "C:\\host\\C/x\\host\\C\r\nno separator\r\nC:\\host\\D(Data)/x\\host\\D\r\n", Encoding.Unicode);

            List<string> made = new List<string>();
            VosManager.RestoreJunctionDirectoryInfo(host, list, made);

            Assert.Equal(new[] { Path.Combine(host, "D(Data)") }, made);
            Assert.True(Directory.Exists(Path.Combine(host, "D(Data)")));

            // Only the reported folders go, so C, which existed before the restore, stays.
            VosManager.DeleteOldJunctionInfo(made);
            Assert.False(Directory.Exists(Path.Combine(host, "D(Data)")));
            Assert.True(Directory.Exists(Path.Combine(host, "C")));
        }

        [Fact]
        public void RefreshVEDriverMirrorsTheDrivesAndListsTheirJunctions()
        {
            string host = Path.Combine(VEPath, "S", "host");
            Directory.CreateDirectory(Path.Combine(host, "share"));
            // The share folder exists before the first refresh and survives the second. The stale
            // folder appears between the two refreshes and should be removed by the second.
            VosManager.RefreshVEDriver(NewInfo("DravaRioTestHive"));
            Directory.CreateDirectory(Path.Combine(host, "stale"));

            // The second refresh finds the drive folders holding the desktop.ini of the first.
            VosManager.RefreshVEDriver(NewInfo("DravaRioTestHive"));

            Assert.True(Directory.Exists(Path.Combine(host, "share")));
            Assert.False(Directory.Exists(Path.Combine(host, "stale")));
            // Every folder but share counts as a drive folder and must hold a desktop.ini.
            string[] drives = Directory.GetDirectories(host).Select(Path.GetFileName).Where(d => d != "share").ToArray();
            Assert.NotEmpty(drives);
            Assert.All(drives, d => Assert.True(File.Exists(Path.Combine(host, d, "desktop.ini"))));

            string elsewhere = Path.Combine(VEPath, "elsewhere");
            List<string> restored = new List<string>();
            // The elsewhere folder does not exist yet, so every entry of the refreshed list is
            // missing and is made. The names restored must therefore match the drive folders one
            // for one.
            VosManager.RestoreJunctionDirectoryInfo(elsewhere, Path.Combine(VEPath, "S", "WINDOWS", "DravaRioJunctionInfo.bin"), restored);
            Assert.Equal(drives.OrderBy(d => d), restored.Select(Path.GetFileName).OrderBy(d => d));
        }

        [Fact]
        public void JunctionLaunchesResetVosValAndRunProcess()
        {
            // After each launch, VosVal is expected back at "VosStyle=1" and RunProcess unset.
            VosManager.CreateJunctionVos("VosBin.ini", "C:\\host\\C", "x\\host\\C", "DravaRioJob", "DravaRioDesk", "fsjuction.bin");
            Assert.Equal("VosStyle=1", System.Environment.GetEnvironmentVariable("VosVal"));
            Assert.Null(System.Environment.GetEnvironmentVariable("RunProcess"));

            VosManager.DeleteJunctionInfoInVos("VosBin.ini", "C:\\host\\C", "DravaRioJob", "DravaRioDesk", "fsjuction.bin");
            Assert.Equal("VosStyle=1", System.Environment.GetEnvironmentVariable("VosVal"));
            Assert.Null(System.Environment.GetEnvironmentVariable("RunProcess"));
        }
    }
}
