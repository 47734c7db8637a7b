/*
 * Exercises VosManager's launches: RunVOS writing a VE's settings into a registry hive, the
 * loader, RunProcess, ShowFolder, the launch outside the VE and the voscfginfo requests. Each
 * launch is expected to leave this process's VosVal at "VosStyle=1" and RunProcess unset. The
 * commands write their environment or a marker file, which WaitForFile then reads.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Dravario.VOS.Tests
{
    public class LaunchTests : VETests
    {
        [Fact]
        public void RunVOSWritesVosValAndSidForEachAccountOfTheHive()
        {
            // A fresh hive name per run keeps runs apart. The finally block removes the hive, and
            // passing false means a hive that was never made raises nothing.
            string hive = "DravaRioTest" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.True(VosManager.RunVOS(NewInfo(hive), true));

                // The value RunVOS is expected to store: the job, the ini and junction files in
                // DataPath, style 0 and the current user.
                string vosVal = string.Format("VosJob=DravaRioJob;VosIni={0};VosjncBin={1};VosStyle=0;UserName={2}",
                                              Path.Combine(DataPath, "VosBin.ini"), Path.Combine(DataPath, "fsjuction.bin"),
                                              System.Environment.UserName);
                // The three well-known service accounts plus a key named SID. Each one's
                // Environment key must hold that VosVal and the same SID as this process's SID
                // variable.
                foreach (string account in new[] { "S-1-5-18", "S-1-5-19", "S-1-5-20", "SID" })
                {
                    using (RegistryKey key = Registry.Users.OpenSubKey(hive + "\\USER\\" + account + "\\Environment"))
                    {
                        Assert.Equal(vosVal, key.GetValue("VosVal"));
                        Assert.Equal(System.Environment.GetEnvironmentVariable("SID"), key.GetValue("SID"));
                    }
                }
                Assert.StartsWith("S-1-5-", System.Environment.GetEnvironmentVariable("SID"));
                Assert.Equal("VosStyle=1", System.Environment.GetEnvironmentVariable("VosVal"));
            }
            finally
            {
                Registry.Users.DeleteSubKeyTree(hive, false);
            }
        }

        [Fact]
        public void ExecuteProcessByVosHandsTheJobToTheLoader()
        {
            string env = Path.Combine(VEPath, "env.txt");
            // The child's environment is expected to carry VosVal with VosStyle=0 and the given
            // job and files, while this process's own VosVal returns to style 1.
            VosManager.ExecuteProcessByVos("VosBin.ini", "fsjuction.bin", "/bin/sh -c \"env > " + env + "\"", "DravaRioJob", "DravaRioDesk");

            Assert.Equal("VosStyle=1", System.Environment.GetEnvironmentVariable("VosVal"));
            Assert.Contains("VosVal=VosJob=DravaRioJob;VosIni=VosBin.ini;VosjncBin=fsjuction.bin;VosStyle=0;", WaitForFile(env));
        }

        [Fact]
        public void RunProcessRunsTheCommandInTheVEAndClearsItsSettings()
        {
            string env = Path.Combine(VEPath, "env.txt");
            VosManager.RunProcess("DravaRioJob", DataPath, "DravaRioDesk", "/bin/sh", "-c \"env > " + env + "\"", VEPath);

            Assert.Equal("VosStyle=1", System.Environment.GetEnvironmentVariable("VosVal"));
            Assert.Null(System.Environment.GetEnvironmentVariable("RunProcess"));
            string seen = WaitForFile(env);
            Assert.Contains("VosjncBin=" + Path.Combine(DataPath, "fsjuction.bin") + ";", seen);
            // RunProcess reaches the child as the quoted program with its arguments, false, the
            // working folder and false, matching the command;flag;working folder;flag form.
            Assert.Contains("RunProcess=\"/bin/sh\" -c \"env > " + env + "\";false;" + VEPath + ";false;", seen);

            VosManager.ShowFolder("DravaRioJob", DataPath, "DravaRioDesk", "", VEPath, VEPath);
            Assert.Equal("VosStyle=1", System.Environment.GetEnvironmentVariable("VosVal"));
            Assert.Null(System.Environment.GetEnvironmentVariable("RunProcess"));
        }

        [Fact]
        public void RunProcessByNoVOSRunsTheCommandOutsideTheVE()
        {
            string marker = Path.Combine(VEPath, "marker");
            // The touch runs outside the VE, and the test passes once its marker file appears.
            VosManager.RunProcessByNoVOS("DravaRioDesk", "/usr/bin/touch", marker, VEPath, false);

            Assert.Null(System.Environment.GetEnvironmentVariable("RunProcess"));
            WaitForFile(marker);
        }

        [Fact]
        public void VoscfginfoRequestsRunToTheirEnd()
        {
            // Nothing is asserted here: the test passes when the four requests, in this order,
            // raise no exception.
            VosManager.RunVoscfginfo_OpenVE("DravaRioDesk");
            VosManager.RunVoscfginfo_SwitchDesktop("DravaRioDesk", "Default");
            VosManager.RunVoscfginfo_CloseVE("DravaRioDesk");
            VosManager.RunVoscfginfo_CloseDravaRio();
        }
    }
}
