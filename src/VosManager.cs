/*
 * Launches and coordinates the processes of a virtual environment (VE). Most launchers write their
 * parameters into the process-wide environment variables VosVal and, when a command is relayed,
 * RunProcess, then start a helper (VosLoader.exe, or VosLocalPro.exe without VosVal) through
 * DesktopManager on a named desktop, and afterwards set VosVal back to "VosStyle=1" and clear
 * RunProcess. Because these variables belong to the whole process, a launch relies on nothing else
 * changing them between its set and its reset. RunVOS drives start-up in this order: registry
 * environment, Bath.exe, RefreshVEDriver (which calls RestoreJunctionDirectoryInfo,
 * CreateJunctionVos and DeleteOldJunctionInfo in that order), services.exe, Explorer and the UI.
 * The voscfginfo wrappers switch desktops and open or close VEs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DravaRio;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using DravaRio.RegFilter;
using Dravario.VOS;
using DravaRio.Logging;
using Dravario.Win32;

namespace Dravario.VOS
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so what one call leaves for a later
    /// one is stored outside it, for example the DravaRioJunctionInfo.bin list that RefreshVEDriver
    /// writes and reads back on its next run.
    /// </summary>
    public class VosManager
    {
        /// <summary>
        /// Builds a VE's scripts in three ordered steps: an ini script at vos_Path\Data\Default.sw,
        /// the Default.xml script in the config folder fed with the host path vos_Path\S, the share
        /// path, the user hive name and the VirtualHardware map, and then a VOS script in the Data
        /// folder. For vos_Path "D:\VE1", the ini goes to D:\VE1\Data\Default.sw and the host path
        /// is D:\VE1\S.
        /// </summary>
        public static void BuildScript(string vos_Path, string SharePath,
                                            string userHiveName, Dictionary<string, VirtualHardware> VHD)
        {
            Logger log = new Logger();
            string dataPath = Path.Combine(vos_Path, "Data");
            string XMLscriptName = Path.Combine(DravaRioDir.GetDravaRioDir("config"), "Default.xml");

            string iniScriptName = Path.Combine(dataPath, "Default.sw");

            string hostPath = Path.Combine(vos_Path, "S");
            ScriptManager.CreateIniFile(dataPath, XMLscriptName, iniScriptName);

            ScriptManager.CreateXmlScript(XMLscriptName, hostPath, SharePath, userHiveName, VHD);

            ScriptManager.CreateVosScript(dataPath);
            // The XML script is removed once the three steps are done, and a failed delete is only
            // logged, so the caller sees no error. Exceptions from the three ScriptManager calls
            // are not caught here; they reach the caller, and the XML file is then left in place.
            try
            {
                File.Delete(XMLscriptName);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }
        /// <summary>
        /// Only forwards its arguments unchanged to CreateProcessByVos.
        /// </summary>
        public static void ExecuteProcessByVos(string VOSBin, string JunPath, string cmd,
                                                    string jobname, string desktopname)
        {
            CreateProcessByVos(VOSBin, JunPath, cmd, jobname, desktopname);
        }
        /// <summary>
        /// Launches cmd through VosLoader.exe on the given desktop. VosVal names the job, the ini
        /// path (VOSBin) and the junction bin path (JunPath). The method waits at most two seconds
        /// and then releases the process handle whether or not the process has exited; nothing is
        /// returned, so the exit code and process id are not available to the caller.
        /// </summary>
        public static void CreateProcessByVos(string VOSBin, string JunPath, string cmd,
                                                string jobname, string desktopname)
        {
            const string cmdFormat = "VosJob={0:s};VosIni={1:s};VosjncBin={2:s};VosStyle=0;UserName={3:s}";

            // Example: jobname "Job1", VOSBin "D:\VE1\Data\VosBin.ini", JunPath
            // "D:\VE1\Data\fsjuction.bin" and user "user1" give
            // "VosJob=Job1;VosIni=D:\VE1\Data\VosBin.ini;VosjncBin=D:\VE1\Data\fsjuction.bin;VosStyle=0;UserName=user1".
            // The same format string is repeated in each VosLoader launcher of this class.
            string cmdVosVal = String.Format(cmdFormat, jobname, VOSBin, JunPath, System.Environment.UserName);

            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);

            string vosloader = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLoader.exe");

            // The loader path is quoted, but cmd is appended unquoted, so cmd must carry its own
            // quotes when it holds a path with spaces.
            Process process = DesktopManager.CreateProcess(
                               String.Format("\"{0:S}\" {1:S}",
                                     vosloader, cmd), desktopname);

            // WaitForExit(2000) returns after two seconds even if the loader is still running;
            // Close then only frees this object's handle and does not end the process.
            process.WaitForExit(2000);

            process.Close();

            // "VosStyle=1" is the value the launchers leave behind after each launch. If
            // CreateProcess or WaitForExit throws, this reset is skipped and the VosStyle=0 string
            // stays in the environment.
            cmdVosVal = "VosStyle=1";

            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);
        }
        /// <summary>
        /// Same launch as CreateProcessByVos, but without any wait: the started Process is
        /// returned, and the caller owns it and must Close it, as the RunProcess and ShowFolder
        /// methods do.
        /// </summary>
        public static Process CreateProcessVos(string VOSBin, string JunPath, string cmd,
                                                string jobname, string desktopname)
        {
            const string cmdFormat = "VosJob={0:s};VosIni={1:s};VosjncBin={2:s};VosStyle=0;UserName={3:s}";

            string cmdVosVal = String.Format(cmdFormat, jobname, VOSBin, JunPath, System.Environment.UserName);
            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);
            string vosloader = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLoader.exe");

            Process process = DesktopManager.CreateProcess(
                              String.Format("\"{0:S}\" {1:S}",
                                    vosloader, cmd), desktopname);

            // The reset runs right after creation, before the caller has looked at the process. An
            // exception from CreateProcess is not caught here, so in that case VosVal keeps its
            // VosStyle=0 value.
            cmdVosVal = "VosStyle=1";
            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);

            return process;
        }
        private static int EnumDesktopWindowsCallBack(IntPtr hWnd, int lParam)
        {
           
            return 0;
        }
        /// <summary>
        /// Refresh Virtual Envioment driver
        /// </summary>
        /// <param name="VEInfo"></param>
        public static bool RefreshVEDriver(VERuntimeInfo VEInfo)
        {
            // Mirrors the host's logical drives into the VE. It makes one folder per drive under
            // AbsolutePath\S\host, sets an icon on each, has MakeLink build junctions inside the
            // VE, and deletes the folders of drives that are gone. Any exception in the main body
            // is logged and ends the refresh early. The method returns false on every path, and
            // RunVOS does not read the result.
            Dictionary<string, Label_Info> ourSystemDriver = new Dictionary<string, Label_Info>(); 

            // Maps the names of folders already under host, apart from "share", to whether a
            // current drive still matches them; entries still false at the end are deleted.
            Dictionary<string, bool> veDriver = new Dictionary<string, bool>();

            // Fills ourSystemDriver with drive keys, each with its label and drive type; the keys
            // are used as folder names below.
            Utility.GetLogicalDrivesInfo(ref ourSystemDriver);
            Logger log = new Logger();
            log.Debug("---------------------VOSManager RefreshVEDriver-------------------------------------");
            log.Debug("       RefreshVEDriver " + VEInfo.VEGuid.ToString());
            try
            {
                log.Debug("_VERuntimeCollection[VEGuid].AbsolutePath " + VEInfo.AbsolutePath);

                string VEFullPath = Path.Combine(VEInfo.AbsolutePath,"S");
                log.Debug("VEFullPath " + VEFullPath);
                // Open ve host folder
                string hostFolder = Path.Combine(VEFullPath, "host");
                log.Debug("hostFolder " + hostFolder);
                // The host folder is created when missing, so GetDirectories does not fail on a
                // new VE; in that case vedrivers is empty and nothing is deleted at the end.
                if (Directory.Exists(hostFolder) == false)
                    Directory.CreateDirectory(hostFolder);
                string[] vedrivers = Directory.GetDirectories(hostFolder);
                foreach(string tempDriver in vedrivers)
                {
                    string drivername = Path.GetFileName(tempDriver);
                    // The name is lowered before the test, so "Share" or "SHARE" is skipped too.
                    // Such a folder never enters veDriver, and the deletion loop applies the same
                    // test before indexing veDriver.
                    if(drivername.ToLower() != "share")
                    {
                        log.Debug("       " + drivername + "   false");
                        veDriver.Add(drivername, false);
                    }
                }
                // driverParameter and VIDString collect "/"-separated lists of VE-side and
                // host-side paths for MakeLink; absPathVID collects one "VE path/host path" pair
                // per line for the junction info file.
                string driver;
                string driverParameter = string.Empty;
                string VIDString = string.Empty;
                string absPathVID = string.Empty;

                // ourPath is the parent of the current directory plus "\host": with current
                // directory "C:\App\bin" it is "C:\App\host". It therefore depends on the
                // process's current directory at the moment of the call.
                string ourPath = Path.GetDirectoryName(System.Environment.CurrentDirectory) + "\\host";

                foreach (string key in ourSystemDriver.Keys)
                {
                    log.Debug("       " + key + "   true");
                    int iconIndex = 0;
                    // A drive without a label is named by its key alone. With a label, the folder
                    // name is key(label) after the characters below are stripped. Example: key "E"
                    // and label "Work/Files.1" give "E(WorkFiles1)"; a label made only of stripped
                    // characters, such as "..", gives "E()".
                    if (ourSystemDriver[key].Label ==  string.Empty)
                    {
                        driver = key;
                    }
                    else
                    {
                        string driverNameExt;
                        driverNameExt = ourSystemDriver[key].Label;
                        driverNameExt = driverNameExt.Replace("/", "");
						driverNameExt = driverNameExt.Replace("\\", "");
                        driverNameExt = driverNameExt.Replace("?", "");
                        driverNameExt = driverNameExt.Replace("*", "");
                        driverNameExt = driverNameExt.Replace(":", "");
                        driverNameExt = driverNameExt.Replace("'", "");
                        driverNameExt = driverNameExt.Replace("\"", "");
                        driverNameExt = driverNameExt.Replace("&", "");
                        driverNameExt = driverNameExt.Replace("~", "");
                        driverNameExt = driverNameExt.Replace(".", "");
                        driverNameExt = driverNameExt.Replace(",", "");
                        driverNameExt = driverNameExt.Replace(";", "");
                        driver = key + "(" + driverNameExt + ")";
                    }
                    // A folder that already matches this drive is marked as kept; a drive with no
                    // existing folder simply gets one created below.
                    if(veDriver.ContainsKey(driver))
                    {
                        veDriver[driver] = true;
                    }

                    string absPath = Path.Combine(hostFolder, driver);
                    DRIVE_TYPE driveType = ourSystemDriver[key].DriveType;
                    // Picks the icon index into SHELL32.dll that is passed to ChangeDriverICON;
                    // drive types not listed here keep index 0.
                    switch (driveType)
                    {
                        case DRIVE_TYPE.DRIVE_REMOVABLE:
                            iconIndex = 7;
                            break;
                        case DRIVE_TYPE.DRIVE_FIXED:
                            iconIndex = 8;
                            break;
                        case DRIVE_TYPE.DRIVE_CDROM:
                            iconIndex = 11;
                            break;
                        case DRIVE_TYPE.DRIVE_REMOTE:
                            iconIndex = 9;
                            break;
                    }

                    log.Debug(absPath);

                    string sysRoot = System.Environment.GetEnvironmentVariable("SystemRoot");

                    string strShell32 = Path.Combine(sysRoot, "system32\\SHELL32.dll");

                    // Inside the VE, each drive appears at the fixed path C:\host\<folder>, while
                    // the host side is ourPath\<key>. Example: folder "E(WorkFiles1)" with ourPath
                    // "C:\App\host" adds "C:\host\E(WorkFiles1)/" to driverParameter,
                    // "C:\App\host\E/" to VIDString and the line
                    // "C:\host\E(WorkFiles1)/C:\App\host\E" to absPathVID.
                    string strVEDrive = "C:\\host\\" + driver;
                    string strHostDrive = Path.Combine(ourPath, key);
                    driverParameter = driverParameter + strVEDrive + "/";
                    VIDString = VIDString + strHostDrive + "/";
                    string strvolumeInfo = strVEDrive + "/" + strHostDrive;
                    absPathVID = absPathVID + strvolumeInfo + "\r\n";
                    log.DebugFormat("===JunctionPath is {0}", strVEDrive);
                    // The drive folder is removed with its contents, such as the desktop.ini that
                    // ChangeDriverICON wrote there on the last refresh, and made again below.
                    if (Directory.Exists(absPath))
                    {
                        Directory.Delete(absPath, true);
                    }

                    if (Directory.Exists(absPath) == false)
                    {
                        log.Debug("       Create:" + key);
                        Directory.CreateDirectory(absPath);
                    }

                    // vedriver is the same folder as absPath. hostDriver, by contrast, is built
                    // from the parent folder of DravarioSource plus Host\<key>, which need not
                    // equal ourPath.
                    string vedriver = Path.Combine(VEFullPath, "host\\" + driver);
                    string hostDriver = Path.Combine(Path.GetDirectoryName(Environment.UniqueInstance.DravarioSource), "Host\\" + key);
                    Utility.ChangeDriverICON(vedriver, hostDriver, strShell32, iconIndex);
                }
                // Create links
                driverParameter = driverParameter.Substring(0, driverParameter.Length - 1);
                // The trailing "/" is dropped from each list, here and just above. With no drives
                // at all, the lists are empty and Substring(0, -1) throws; the outer catch logs
                // it, and no junctions, info file or stale-folder deletion follow.
                VIDString = VIDString.Substring(0, VIDString.Length - 1);
                string junctionPath = Path.Combine(VEInfo.AbsolutePath, "Data\\VosBin.ini");
                string fsJuctionPath = Path.Combine(VEInfo.AbsolutePath, "Data\\fsjuction.bin");
                log.DebugFormat("makelink.exe {0} {1}", driverParameter, VIDString);
                // oldJunctionInfo receives the folders that RestoreJunctionDirectoryInfo had to
                // create; DeleteOldJunctionInfo removes them once MakeLink has been started.
                List<string> oldJunctionInfo = new List<string>();
                string strDravaRioJunctionPath = Path.Combine(VEInfo.AbsolutePath, "S\\WINDOWS\\DravaRioJunctionInfo.bin");
                // Reads the info file written by the previous refresh. Every current drive's
                // folder was just recreated in the loop, so the only folders made here are for
                // drives listed last time that are absent now. They exist while CreateJunctionVos
                // runs and are removed right after it.
                RestoreJunctionDirectoryInfo(hostFolder, strDravaRioJunctionPath, oldJunctionInfo);
                try
                {
                    // A failure to launch MakeLink is logged, and the refresh goes on. The 100 ms
                    // sleep and the 500 ms pause inside CreateJunctionVos are the only waits
                    // before the old folders are deleted.
                    CreateJunctionVos(junctionPath,
                                            driverParameter,
                                            VIDString,
                                            VEInfo.GetJobName(),
                                           VEInfo.DesktopName,
                                           fsJuctionPath);
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                // Runs even when CreateJunctionVos failed. A folder that cannot be removed throws
                // out of DeleteOldJunctionInfo into the outer catch, which skips writing the info
                // file and deleting stale folders.
                DeleteOldJunctionInfo(oldJunctionInfo);


                if(File.Exists(strDravaRioJunctionPath))
                {
                    File.Delete(strDravaRioJunctionPath);
                }
                // The new list replaces the old one in UTF-16, the encoding
                // RestoreJunctionDirectoryInfo reads it with, one "VE path/host path" line per
                // drive.
                File.WriteAllText(strDravaRioJunctionPath, absPathVID, Encoding.Unicode);
                // Walks the folders that existed before this refresh and deletes, with its
                // contents, each one not matched by a current drive. A failure here is only logged
                // at debug level, so the remaining folders are still tried.
                foreach (string tempVEDriver in vedrivers)
                {
                    string driverName = Path.GetFileName(tempVEDriver);
                    if(driverName.ToLower() != "share")
                    {
                        if(!veDriver[driverName])
                        {
                            log.Debug("       Delete:" + driverName);
                            string deletePath = Path.Combine(hostFolder, driverName);
                            if (Directory.Exists(deletePath))
                            {
                                log.Debug("Delete driver " + deletePath);
                                try
                                {
                                    Directory.Delete(deletePath, true);
                                }
                                catch (Exception ex)
                                {
                                    log.Debug(ex);
                                }
                            }
                        }
                    }
                }

               

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            return false;
        }
        /// <summary>
        /// Recreates an empty folder under hostPath for each entry in the junction info file, and
        /// adds to strDeleteDirectInfos only the folders it had to create. A missing file makes the
        /// call do nothing. Each line is cut at its first "/" and then after the last "\" of that
        /// part, so "C:\host\E(WorkFiles1)/C:\App\host\E" yields "E(WorkFiles1)".
        /// </summary>
        public static void RestoreJunctionDirectoryInfo(string hostPath, string strDravaRioJunctionPath, List<string> strDeleteDirectInfos)
        {
            Logger log = new Logger();
            string strJunctionInfo = "";
            string strFolderPath = "";
            if (!System.IO.File.Exists(strDravaRioJunctionPath))
            {
                return;
            }
            StreamReader reader  = new StreamReader(strDravaRioJunctionPath, Encoding.Unicode);
            while ((strJunctionInfo = reader.ReadLine()) != null)
            {
                // Errors are handled line by line: a line without "/", an empty one included,
                // makes Substring throw; it is logged and skipped, and reading continues.
                try
                {
                    int nIndex = strJunctionInfo.IndexOf("/");
                    strJunctionInfo = strJunctionInfo.Substring(0, nIndex);
                    nIndex = strJunctionInfo.LastIndexOf("\\");
                    strJunctionInfo = strJunctionInfo.Substring(nIndex + 1);
                    strFolderPath = System.IO.Path.Combine(hostPath, strJunctionInfo);
                    if (!System.IO.Directory.Exists(strFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(strFolderPath);
                        strDeleteDirectInfos.Add(strFolderPath);
                    }
                }
                catch (System.Exception ex)
                {
                    log.ErrorFormat("RestoreJunctionDirectoryInfo/@by Alex.kim/Error is = {0}", ex.ToString());
                }
                               
            }
            reader.Close();
        }
        /// <summary>
        /// Removes the folders collected by RestoreJunctionDirectoryInfo; an empty list returns at
        /// once. The delete is not recursive, so a folder that is no longer empty throws an
        /// IOException, which is not caught here and stops the remaining deletions.
        /// </summary>
        public static void DeleteOldJunctionInfo(List<string> strDeleteDirectInfos)
        {
            if (strDeleteDirectInfos.Count <= 0)
            {
                return;
            }
            foreach(string item in strDeleteDirectInfos)
            {
                if(System.IO.Directory.Exists(item))
                {
                    System.IO.Directory.Delete(item);
                }
            }
        }
        /// <summary>
        /// Run Virtual envioment
        /// </summary>
        /// <param name="info">Configuration Information</param>
        /// <param name="IsSwitch">IsSwitch at real session or  second session</param>
        /// <returns></returns>
        public static bool RunVOS(VERuntimeInfo info, bool IsSwitch)
        {
            // Reads the ShowUI app setting to decide whether the UI is started. When the setting
            // is absent, the UI runs; when it is present but not "true" or "false", TryParse
            // writes false into IsRunUI, so an unparsable value turns the UI off.
            bool IsRunUI=true;

            if ( System.Configuration.ConfigurationManager.AppSettings["ShowUI"] != null )
                Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["ShowUI"], out IsRunUI);
            return RunVOS(info, IsSwitch,IsRunUI);
        }
        /// <summary>
        /// Starts a VE in a fixed order. Each launch step sits in its own try, so a failing step is
        /// logged and the next one still runs. The method reaches its end with true. Exceptions
        /// from SetJob, DesktopManager.Create, the registry writes, Switch or Close are not caught
        /// here.
        /// </summary>
        public static bool RunVOS(VERuntimeInfo info, bool IsSwitch, bool IsRunUI)
        {
            Logger log = new Logger();
            string DataPath = Path.Combine(info.AbsolutePath, "Data");
            
            info.SetJob(IntPtr.Zero);

            // The returned handle is kept as preDesktop and released by DesktopManager.Close at
            // the end; every process below is started on info.DesktopName.
            IntPtr preDesktop = DesktopManager.Create(info.DesktopName); // Create a new desktop for VE 
			string junctionPath = Path.Combine(DataPath, "VosBin.ini");
            string fsJuctionPath = Path.Combine(DataPath, "fsjuction.bin");
            
            //initial environment variable
            const string cmdFormat = "VosJob={0:s};VosIni={1:s};VosjncBin={2:s};VosStyle=0;UserName={3:s}";

            string cmdVosVal = String.Format(cmdFormat, info.GetJobName(), 
                                                            junctionPath, 
                                                            fsJuctionPath, 
                                                            System.Environment.UserName);

            log.Debug("VosVal" + cmdVosVal);
            // The same VosVal and SID are written to the Environment key of four user hives under
            // the node's registry name: the well-known SIDs S-1-5-18, S-1-5-19 and S-1-5-20, and a
            // key literally named "SID". The SID also goes into this process's own environment.
            string sid = Dravario.Win32.VOS.GetSID();
            RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\S-1-5-18\\Environment", "VosVal", cmdVosVal);
			RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\S-1-5-18\\Environment", "SID", sid);
            RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\S-1-5-19\\Environment", "VosVal", cmdVosVal);
			RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\S-1-5-19\\Environment", "SID", sid);
            RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\S-1-5-20\\Environment", "VosVal", cmdVosVal);
            RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\S-1-5-20\\Environment", "SID", sid);
            RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\SID\\Environment", "VosVal", cmdVosVal);
			RegManager.WriteValueToReg(Registry.Users, info.Node.GetRegName() + "\\USER\\SID\\Environment", "SID", sid);
			
			System.Environment.SetEnvironmentVariable("SID", sid);
			
            string stBin = DravaRioDir.GetDravaRioDir("bin");
            string stVos = DravaRioDir.GetDravaRioDir("vos");

            // Explorer and services.exe are fixed C:\Windows paths, and the working directory of
            // the first two launches is C:\WINDOWS\system32\, so these launches assume Windows
            // lives on C:.
            string explorer = "C:\\Windows\\Explorer.exe";

            string exeService = @"C:\Windows\system32\services.exe";

            string vosloader = Path.Combine(stVos, "VosLoader.exe");

            string startUI = Path.Combine(stBin, "DravarioUI.exe");

            try
            {
                string bath = Path.Combine(stBin, "Bath.exe");
                // VosVal is rebuilt before each launch because the previous launch set it back to
                // "VosStyle=1". The string is the same every time, since none of its inputs change
                // during this method.
                cmdVosVal = String.Format(cmdFormat, info.GetJobName(),
                                                               junctionPath,
                                                               fsJuctionPath,
                                                               System.Environment.UserName);

                System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);

                DesktopManager.CreateProcessGetExitCode(String.Format("\"{0:S}\" {1:S}", vosloader, bath), info.DesktopName, @"C:\WINDOWS\system32\",false);
                cmdVosVal = "VosStyle=1";
                System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);

                // The two-second sleeps after Bath.exe and after services.exe are the only spacing
                // between steps; RefreshVEDriver runs between the two.
                System.Threading.Thread.Sleep(2000);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            
            try
            {
                RefreshVEDriver(info);
            }
            catch (Exception ex)
            {
                log.Error("RefreshVEDriver is erroring :Information is " + ex.ToString());
            }

            try
            {
                cmdVosVal = String.Format(cmdFormat, info.GetJobName(),
                                                 junctionPath,
                                                 fsJuctionPath,
                                                 System.Environment.UserName);

                System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);     

                // The number returned is passed to LogProcessId. For Explorer, the same call's
                // result is used as the process id handed to MonitorExlporer.
                int exitCode = DesktopManager.CreateProcessGetExitCode(String.Format("\"{0:S}\" {1:S}",
                                                  vosloader, exeService), info.DesktopName, @"C:\WINDOWS\system32\", false);
                Utility.LogProcessId(exitCode);

                cmdVosVal = "VosStyle=1";
                System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);                                                  
                                                  
                System.Threading.Thread.Sleep(2000);

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            // Explorer starts by default. The StartExplorer setting can turn it off, and an
            // unparsable value turns it off as well through TryParse. Explorer is still forced on
            // for the Enterprise version when Utility.CheckTheWTS returns true, and for the VE
            // with the fixed Guid below.
            bool IsStartExplorer = true;
            if(System.Configuration.ConfigurationManager.AppSettings["StartExplorer"] != null)
                Boolean.TryParse(System.Configuration.ConfigurationManager.AppSettings["StartExplorer"], out IsStartExplorer);
            bool IsRunningAsService = Utility.CheckTheWTS();

            Dravario.Security.VersionType vt = Dravario.Security.SecurityManager.UniqueInstance.GetVersionType();
            if (vt == Dravario.Security.VersionType.vEnterprise && IsRunningAsService)
                IsStartExplorer = true;

            if(info.VEGuid == new Guid("00000000-0000-0000-0000-000000000010"))
            {
                // SCCM PKG
                IsStartExplorer = true;
            }
            // Start Explorer
            if (IsStartExplorer)
            {
                try
                {
                    cmdVosVal = String.Format(cmdFormat, info.GetJobName(),
                                                                    junctionPath,
                                                                    fsJuctionPath,
                                                                    System.Environment.UserName);

                    System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);  

                    // Explorer's working directory is this process's USERPROFILE.
                    string workDir = System.Environment.GetEnvironmentVariable("USERPROFILE");

                    int processID = DesktopManager.CreateProcessGetExitCode(String.Format("\"{0:S}\" {1:S}",
                                                          vosloader, explorer), info.DesktopName, workDir, false);
                    Utility.LogProcessId(processID);

                    cmdVosVal = "VosStyle=1";
                    System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);  

                    Dravario.Client.ServiceStub.MonitorExlporer(processID, info.GetJobName(), info.VEDataPath, info.DesktopName);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
            }

            try
            {
                if (IsRunUI)
                {

                    // The UI gets DravarioSource as one quoted argument and runs in the bin
                    // folder. Only its id is passed to MonitorUI, and Close frees the handle
                    // without stopping the UI.
                    Process process = DesktopManager.CreateProcess(
                                       String.Format("\"{0:S}\" \"{1}\"",
                                                     startUI, Environment.UniqueInstance.DravarioSource), info.DesktopName, stBin, false);

                    Dravario.Client.ServiceStub.MonitorUI(process.Id, info.DesktopName);


                    process.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            // With IsSwitch set, the switch to this VE is requested only after all the processes
            // above have been started.
            if (IsSwitch)
            {
                Dravario.Client.ServiceStub.Switch(info.VEGuid);
            }
            DesktopManager.Close(preDesktop); // Close the desktop on Default Desktop   
           
            return true;
        }
        /// <summary>
        /// Runs MakeLink.exe inside the VE: MakeLink's command line goes into the RunProcess
        /// variable, and VosLoader starts RunProcess.exe on the desktop. VOSBin and JncPath become
        /// VosIni and VosjncBin. src and tar are the "/"-separated lists built by RefreshVEDriver.
        /// </summary>
        public static void CreateJunctionVos(string VOSBin, string src, string tar,
                                               string jobname, string desktopname, string JncPath)
        {
            Logger log = new Logger();
            string stBin = DravaRioDir.GetDravaRioDir("bin");
            string stVos = DravaRioDir.GetDravaRioDir("vos");

            string execFile = Path.Combine(stBin, "RunProcess.exe");

            const string cmdFormat = "VosJob={0:s};VosIni={1:s};VosjncBin={2:s};VosStyle=0;UserName={3:s}";

            string cmdVosVal = String.Format(cmdFormat, jobname, VOSBin, JncPath, System.Environment.UserName);

            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);

            string vosloader = Path.Combine(stVos, "VosLoader.exe");

            string makelink = Path.Combine(stBin, "MakeLink.exe");

            // Example: src "C:\host\E(WorkFiles1)", tar "C:\App\host\E" and current directory
            // "C:\App\bin" give "\"<bin>\MakeLink.exe\" \"C:\host\E(WorkFiles1)\"
            // \"C:\App\host\E\";true;C:\App\bin;true". The fields after the quoted command are
            // ";"-separated, as in the RunProcess methods, which put false where this one puts
            // true.
            string Cmd = string.Format("\"{0:S}\" \"{1:S}\" \"{2:S}\";true;{3:S};true",
                                            makelink,
                                            src,
                                            tar,
                                            System.Environment.CurrentDirectory);
            log.DebugFormat("VosManager.DeleteJunctionInfoInVos : RunProcess is {0}", Cmd);
            System.Environment.SetEnvironmentVariable("RunProcess", Cmd);

            try
            {
                // The returned Process is not kept, and the 500 ms sleep is the only pause between
                // the launch and the reset of both variables below.
                DesktopManager.CreateProcess(
                                String.Format("\"{0:S}\" \"{1:S}\"",
                                         vosloader, execFile), desktopname, System.Environment.CurrentDirectory, false, true);

                System.Threading.Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
          
            // Both variables are reset even after a failed launch, because the catch above does
            // not rethrow.
            cmdVosVal = "VosStyle=1";
            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);
            System.Environment.SetEnvironmentVariable("RunProcess", null);
        }
        /// <summary>
        /// Same launch as CreateJunctionVos, with MakeLink given the fixed first argument "\D" and
        /// deletePoint as the second, each quoted.
        /// </summary>
        public static void DeleteJunctionInfoInVos(string VOSBin,string deletePoint,
                                               string jobname, string desktopname, string JncPath)
        {
            Logger log = new Logger();
            string stBin = DravaRioDir.GetDravaRioDir("bin");
            string stVos = DravaRioDir.GetDravaRioDir("vos");

            string execFile = Path.Combine(stBin, "RunProcess.exe");

            string mklinkFile = @"\D";

            const string cmdFormat = "VosJob={0:s};VosIni={1:s};VosjncBin={2:s};VosStyle=0;UserName={3:s}";

            string cmdVosVal = String.Format(cmdFormat, jobname, VOSBin, JncPath, System.Environment.UserName);

            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);

            string vosloader = Path.Combine(stVos, "VosLoader.exe");

            string makelink = Path.Combine(stBin, "MakeLink.exe");

            string Cmd = string.Format("\"{0:S}\" \"{1:S}\" \"{2:S}\";true;{3:S};true",
                                           makelink,
                                           mklinkFile,
                                           deletePoint,
                                           System.Environment.CurrentDirectory);
            log.DebugFormat("VosManager.DeleteJunctionInfoInVos : RunProcess is {0}", Cmd);
            System.Environment.SetEnvironmentVariable("RunProcess", Cmd);

            try
            {
                DesktopManager.CreateProcess(
                                String.Format("\"{0:S}\" \"{1:S}\"",
                                         vosloader, execFile), desktopname, System.Environment.CurrentDirectory, false, true);
                System.Threading.Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("DeleteJunctionInfoInVos: {0}", ex.ToString());
            }
           
            cmdVosVal = "VosStyle=1";
            System.Environment.SetEnvironmentVariable("VosVal", cmdVosVal);
            System.Environment.SetEnvironmentVariable("RunProcess", null);
        }
        /// <summary>
        /// Run Process
        /// </summary>
        /// <param name="JobName"></param>
        /// <param name="IniPath"></param>
        /// <param name="DesktopName"></param>
        /// <param name="ProcessName"></param>
        /// <param name="args"></param>
        /// <param name="workDir"></param>
        /// <returns></returns>
        public static int RunProcess(string JobName, string IniPath, string DesktopName,
										   string ProcessName, string args, string workDir)
        {
            // Runs ProcessName with args inside the VE: RunProcess.exe is started by VosLoader
            // through CreateProcessVos. An empty or null workDir falls back to the current
            // directory. The code returned is the loader's, read without waiting: if the loader
            // has not yet exited, reading ExitCode throws and 0 is returned, so 0 does not tell
            // success apart from still running.
            Logger log = new Logger();
            if (workDir == String.Empty || workDir == null)
            {
                workDir = System.Environment.CurrentDirectory;
            }

            log.DebugFormat("RunProcess({0:s},{1:s},{2:s},{3:s},{4:s},{5:s})",
           JobName,
           IniPath,
           DesktopName,
           ProcessName,
           args,
           workDir);

            string junctionPath = Path.Combine(IniPath, "VosBin.ini");
			
            string fsJuctionPath = Path.Combine(IniPath, "fsjuction.bin");

            // Example: ProcessName "C:\Tools\a.exe", args "-x 1" and workDir "C:\Work" give
            // "\"C:\Tools\a.exe\" -x 1;false;C:\Work;false;". Only the program path is quoted;
            // args is not.
            string CmdLine = string.Format("\"{0:S}\" {1:S};false;{2:S};false;",
                        ProcessName,
                        args,
                        workDir);

            string strRunProcess = "\"" + Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe") + "\"";

            // RunProcess is set here and VosVal inside CreateProcessVos, so both are in place when
            // the loader starts. If CreateProcessVos throws, the exception leaves this method and
            // RunProcess is not cleared.
            System.Environment.SetEnvironmentVariable("RunProcess", CmdLine);

            Process process = CreateProcessVos(junctionPath,
                                     fsJuctionPath,
                                     strRunProcess,
                                     JobName,
                                     DesktopName);

            int nExitCode = 0;
            try
            {
                 nExitCode = process.ExitCode;
            }
            catch
            {
                nExitCode = 0;
            }
            process.Close();
            System.Environment.SetEnvironmentVariable("RunProcess", null);
            return nExitCode;
        }
        /// <summary>
        /// Run Process
        /// </summary>
        /// <param name="IniPath"></param>
        /// <param name="DesktopName"></param>
        /// <param name="ProcessName"></param>
        /// <param name="args"></param>
        /// <param name="workDir"></param>
        /// <returns></returns>
		public static int ShowFolder(string JobName, string IniPath, string DesktopName,
										   string ProcessName, string args, string workDir)
        {
            // Follows RunProcess, but its command has args as the first field and "Explorer" where
            // RunProcess puts false. For args "D:\Docs" and workDir "C:\Work" it is
            // "D:\Docs;Explorer;C:\Work;false;". Exit-code handling is the same as in RunProcess.
            Logger log = new Logger();
            if (workDir == String.Empty || workDir == null)
            {
                workDir = System.Environment.CurrentDirectory;
            }

            log.DebugFormat("RunProcess({0:s},{1:s},{2:s},{3:s},{4:s},{5:s})",
           JobName,
           IniPath,
           DesktopName,
           ProcessName,
           args,
           workDir);

            string junctionPath = Path.Combine(IniPath, "VosBin.ini");
			
            string fsJuctionPath = Path.Combine(IniPath, "fsjuction.bin");

            string CmdLine = string.Format("{1:S};Explorer;{2:S};false;",
                        ProcessName,
                        args,
                        workDir);

            string strRunProcess = "\"" + Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe") + "\"";

            System.Environment.SetEnvironmentVariable("RunProcess", CmdLine);

            Process process = CreateProcessVos(junctionPath,
                                     fsJuctionPath,
                                     strRunProcess,
                                     JobName,
                                     DesktopName);

            int nExitCode = 0;
            try
            {
                 nExitCode = process.ExitCode;
            }
            catch
            {
                nExitCode = 0;
            }
            process.Close();
            System.Environment.SetEnvironmentVariable("RunProcess", null);
            return nExitCode;
        }
        /// <summary>
        /// Run Process
        /// </summary>
        /// <param name="IniPath"></param>
        /// <param name="DesktopName"></param>
        /// <param name="cmd"></param>
        /// <param name="workDir"></param>
        /// <returns></returns>
        public static int RunProcess(string JobName, string IniPath, string DesktopName, 
										   string cmd, string workDir)
        {
            // Takes a ready command line instead of a program and args. cmd "\"C:\Tools\a.exe\"
            // -x" with workDir "C:\Work" gives "\"C:\Tools\a.exe\" -x;false;C:\Work;false",
            // without the trailing ";" of the six-argument form. Unlike that form, a failure in
            // CreateProcessVos is caught, logged with all the paths and reported as 0, and
            // RunProcess is cleared either way.
            Logger log = new Logger();
            if (workDir == String.Empty || workDir == null)
            {
                workDir = System.Environment.CurrentDirectory;
            }

            log.DebugFormat("RunProcess({0:s},{1:s},{2:s},{3:s},{4:s})",
				JobName,
                IniPath,
                DesktopName,
                cmd,               
                workDir);

            string junctionPath = Path.Combine(IniPath, "VosBin.ini");
 
            string fsJuctionPath = Path.Combine(IniPath, "fsjuction.bin");   
            
            string CmdLine = string.Format("{0:S};false;{1:S};false",
                                    cmd,
                                    workDir);

            string strRunProcess = "\"" + Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe") + "\"";                        
     
            System.Environment.SetEnvironmentVariable("RunProcess", CmdLine);
            int nExitCode = 0;
            Process process = null;
            try
            {
                process = CreateProcessVos(junctionPath,
                                                 fsJuctionPath,
                                                 strRunProcess,
                                                 JobName,
                                                 DesktopName);

                // ExitCode throws while the loader is still running, so a running loader also
                // lands in the catch below: it is logged as an error and 0 is returned.
                nExitCode = process.ExitCode;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.ErrorFormat("CreateProcessVos({0:s},{1:s},{2:s},{3:s},{4:s})",
           junctionPath,
           fsJuctionPath,
           strRunProcess,
           JobName,
           DesktopName);
                nExitCode = 0;
            }
            if (process != null)
                process.Close();
            System.Environment.SetEnvironmentVariable("RunProcess", null); 
            return nExitCode;
        }          
        /// <summary>
        /// Run Process
        /// </summary>
        /// <param name="DesktopName"></param>
        /// <param name="ProcessName"></param>
        /// <param name="args"></param>
        /// <param name="workDir"></param>
        public static void RunProcessByNoVOS(string DesktopName,string ProcessName, string args, string workDir)
        {
            // Starts the program through VosLocalPro.exe instead of VosLoader, and no VosVal is
            // set. Program and args are each quoted: "\"C:\Tools\a.exe\"
            // \"-x\";false;C:\Work;false". RunProcess is cleared right after the launch; the
            // method then waits up to one second, frees the handle and returns nothing.
            Logger log = new Logger();
            if (workDir == String.Empty || workDir == null)
            {
                workDir = System.Environment.CurrentDirectory;
            }

            string CmdLine = string.Format("\"{0:S}\" \"{1:S}\";false;{2:S};false",
                        ProcessName,
                        args,
                        workDir);
            string vosLocalPro = Path.Combine(DravaRioDir.GetDravaRioDir("vos"),"VosLocalPro.exe");

            string execFile = Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe");     

            System.Environment.SetEnvironmentVariable("RunProcess", CmdLine);

            Process process = DesktopManager.CreateProcess("\"" + vosLocalPro + "\" \"" + execFile + "\"", DesktopName, true);                               

            System.Environment.SetEnvironmentVariable("RunProcess", null);

            process.WaitForExit(1000);

            process.Close();            
        }
        /// <summary>
        /// Run Process
        /// </summary>
        /// <param name="DesktopName"></param>
        /// <param name="ProcessName"></param>
        /// <param name="args"></param>
        /// <param name="workDir"></param>
        /// <param name="isHide"></param>
        public static void RunProcessByNoVOS(string DesktopName, string ProcessName, string args, string workDir,bool isHide)
        {
            Logger log = new Logger();
            if (workDir == String.Empty || workDir == null)
            {
                workDir = System.Environment.CurrentDirectory;
            }

            // isHide is written with bool.ToString(), so the field reads "True" or "False" with a
            // capital letter, where the four-argument overload writes a lowercase "false".
            string CmdLine = string.Format("\"{0:S}\" \"{1:S}\";{2:S};{3:S};false",
                        ProcessName,
                        args,
                        isHide.ToString(),
                        workDir);
            string vosLocalPro = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLocalPro.exe");

            string execFile = Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe");

            System.Environment.SetEnvironmentVariable("RunProcess", CmdLine);

            Process process = DesktopManager.CreateProcess("\"" + vosLocalPro + "\" \"" + execFile + "\"", DesktopName, true);

            System.Environment.SetEnvironmentVariable("RunProcess", null);

            process.WaitForExit(1000);

            process.Close();
        }       
        /// <summary>
        /// Run Process
        /// </summary>
        /// <param name="DesktopName"></param>
        /// <param name="ProcessName"></param>
        /// <param name="args"></param>
        /// <param name="workDir"></param>
        /// <param name="isHide"></param>
        /// <param name="IsNeedBreakVos"></param>
        public static void RunProcessByNoVOS(string DesktopName, string ProcessName, string args, string workDir, bool isHide, bool IsNeedBreakVos)
        {
            Logger log = new Logger();
            if (workDir == String.Empty || workDir == null)
            {
                workDir = System.Environment.CurrentDirectory;
            }

            // Same command format and launch as the isHide overload above.
            string CmdLine = string.Format("\"{0:S}\" \"{1:S}\";{2:S};{3:S};false",
                        ProcessName,
                        args,
                        isHide.ToString(),
                        workDir);
            string vosLocalPro = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosLocalPro.exe");

            string execFile = Path.Combine(DravaRioDir.GetDravaRioDir("bin"), "RunProcess.exe");

            System.Environment.SetEnvironmentVariable("RunProcess", CmdLine);

            Process process = DesktopManager.CreateProcess("\"" + vosLocalPro + "\" \"" + execFile + "\"", DesktopName, true);

            System.Environment.SetEnvironmentVariable("RunProcess", null);

            process.WaitForExit(1000);

            process.Close();
        }
        /// <summary>
        /// Run voscfginfo
        /// </summary>
        /// <param name="NewDesktopName"></param>
        /// <param name="OldDesktopName"></param>
        public static void RunVoscfginfo_SwitchDesktop(string NewDesktopName, string OldDesktopName)
        {
            // Runs voscfginfo.exe with "-SwitchDesktop <old> <new>", for example "-SwitchDesktop
            // Default VE1". The tool is started on the old desktop when that desktop is "default"
            // in any letter case, otherwise on the new one, and the call blocks until voscfginfo
            // exits, with no timeout.
            Logger log = new Logger();
            log.DebugFormat("RunVoscfginfo_SwitchDesktop({0:s},{1:s})",
                    NewDesktopName,
                    OldDesktopName);

            string voscfginfo = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "voscfginfo.exe");

            string Parameter = string.Format("-SwitchDesktop {0} {1}",
                            OldDesktopName,
                            NewDesktopName);
            if (OldDesktopName.ToLower() == "default")
            {
                Process process = DesktopManager.CreateProcess("\"" + voscfginfo + "\" " + Parameter, OldDesktopName, true);
                process.WaitForExit();
                process.Close();
            }
            else
            {
                Process process = DesktopManager.CreateProcess("\"" + voscfginfo + "\" " + Parameter, NewDesktopName, true);
                process.WaitForExit();
                process.Close();
            }
        }       
        /// <summary>
        /// InitializeVos
        /// </summary>
        public static void InitializeVos()
        {
        }
        /// <summary>
        /// Run voscfginfo
        /// </summary>
        /// <param name="DesktopName"></param>
        public static void RunVoscfginfo_CloseVE(string DesktopName)
        {
            // Sends "-FreeExitVOS <name> " to voscfginfo. The tool always runs on the "Default"
            // desktop, and the call blocks until it exits.
            Logger log = new Logger();
            log.DebugFormat("RunVoscfginfo_CloseVE({0:s})",
                    DesktopName
                    );

            string voscfginfo = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "voscfginfo.exe");

            string Parameter = string.Format("-FreeExitVOS {0} ",DesktopName);
            
            Process process = DesktopManager.CreateProcess("\"" + voscfginfo + "\" " + Parameter, "Default", true);
            process.WaitForExit();
            process.Close();
        }
        /// <summary>
        /// Run voscfginfo
        /// </summary>
        /// <param name="DesktopName"></param>
        public static void RunVoscfginfo_OpenVE(string DesktopName)
        {
            // Sends "-InitRunVOS <name> " to voscfginfo, started on the "Default" desktop and
            // waited for without a timeout.
            Logger log = new Logger();
            log.DebugFormat("RunVoscfginfo_OpenVE({0:s})",
                    DesktopName
                    );

            string voscfginfo = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "voscfginfo.exe");

            string Parameter = string.Format("-InitRunVOS {0} ", DesktopName);

            Process process = DesktopManager.CreateProcess("\"" + voscfginfo + "\" " + Parameter, "Default", true);
            process.WaitForExit();
            process.Close();
        }
        /// <summary>
        /// Run voscfginfo
        /// </summary>
        public static void RunVoscfginfo_CloseDravaRio()
        {
            // Sends "-CloseDravaRio " to voscfginfo on the "Default" desktop and waits with no
            // timeout; no desktop or job name is passed.
            Logger log = new Logger();
            log.DebugFormat("RunVoscfginfo_CloseDravaRio()"
                    );

            string voscfginfo = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "voscfginfo.exe");

            string Parameter = "-CloseDravaRio ";

            Process process = DesktopManager.CreateProcess("\"" + voscfginfo + "\" " + Parameter, "Default", true);
            process.WaitForExit();
            process.Close();
        }                                                                                                                          
    }
}
