/*
 * Builds the inputs for a virtual environment and runs an external converter on them.
 * CreateXmlScript loads a decrypted XML template chosen by OS version and language. It fills the
 * template's parameter nodes with NT-style paths, adds a Simulate entry for each used virtual disk
 * and a hidden entry for each drive-letter replacement, adds a vrmap entry for each letter D to Z,
 * and saves the result. CreateIniFile writes two UTF-16 INI files, one of which pairs an XML path
 * with an output path. CreateVosScript runs VosMakeBin.exe on the XML2Bin.ini in its input folder,
 * so CreateIniFile must have written that folder first.
 */
using System;
using System.Collections.Generic;
using Dravario.Security;
using Dravario.Win32;
using System.Xml;
using System.IO;
using DravaRio.Logging;
using System.Configuration;

namespace Dravario.VOS
{
    /// <summary>
    /// Holds no fields, so nothing carries over from one call to the next.
    /// </summary>
    class ScriptManager
    {
        /// <summary>
        /// VHD is keyed by drive letter without a colon, and each key is written as a Driver value
        /// and looked up again for the letters D to Z. vos_path needs at least five
        /// backslash-separated segments. Every full-path image path needs a backslash after its
        /// drive letter, or a string call below throws.
        /// </summary>
        public static void CreateXmlScript(string name, string vos_path, string userVEfullpath, string userHiveName, Dictionary<string, VirtualHardware> VHD)
        {
            // Receives the decrypted template stream, which the Template wrapper reads once a
            // branch has picked the file.
            Stream file = null;
            string filepath = string.Empty;
            string dravariodir = DravaRioDir.GetDravaRioDir("config");
            // Major version 6 takes the Win7 template; any other major version, lower or higher,
            // picks an XP template by language, and Japanese shares the English file with every
            // unlisted language.
            if (System.Environment.OSVersion.Version.Major == 6)
            {
                filepath = Path.Combine(dravariodir, "TemplateWin7");
                file = SecurityManager.UniqueInstance.DecryptTemplate(filepath);
            }
            else
            {
                // Environment here is a type with a UniqueInstance member, not System.Environment,
                // which is why system calls in this class spell out System.Environment.
                switch (Environment.UniqueInstance.OsLanguage)
                {
                    case OSLANGUAGE.CHS:
                        filepath = Path.Combine(dravariodir, "TemplateXp_CN");
                        file = SecurityManager.UniqueInstance.DecryptTemplate(filepath);
                        break;

                    case OSLANGUAGE.CHT:
                        filepath = Path.Combine(dravariodir, "TemplateXp_TW");
                        file = SecurityManager.UniqueInstance.DecryptTemplate(filepath);
                        break;

                    case OSLANGUAGE.JP:
                        filepath = Path.Combine(dravariodir, "TemplateXp_EN");
                        file = SecurityManager.UniqueInstance.DecryptTemplate(filepath);
                        break;

                    case OSLANGUAGE.USENG:
                        filepath = Path.Combine(dravariodir, "TemplateXp_EN");
                        file = SecurityManager.UniqueInstance.DecryptTemplate(filepath);
                        break;

                    default:
                        filepath = Path.Combine(dravariodir, "TemplateXp_EN");
                        file = SecurityManager.UniqueInstance.DecryptTemplate(filepath);
                        break;

                }
            }

            Template template_xml = new Template(file);

            // Each value goes into the node's first child, so every parameter node must already
            // hold a text node; the \??\ prefix turns a Win32 path into an NT object path.
            XmlNode nodeParam = template_xml.GetNodeByID("id", "p1");
            XmlNode nodeText = nodeParam.ChildNodes[0];
            nodeText.Value = @"\??\" + vos_path;

            nodeParam = template_xml.GetNodeByID("id", "p2");
            nodeText = nodeParam.ChildNodes[0];
            nodeText.Value = @"\??\" + userVEfullpath;

            nodeParam = template_xml.GetNodeByID("id", "p3");
            nodeText = nodeParam.ChildNodes[0];
            nodeText.Value = @"\REGISTRY\USER" + @"\" + userHiveName;

            nodeParam = template_xml.GetNodeByID("id", "p4");
            nodeText = nodeParam.ChildNodes[0];
            nodeText.Value = @"\REGISTRY\USER\syshive";

            nodeParam = template_xml.GetNodeByID("id", "p5");
            nodeText = nodeParam.ChildNodes[0];
            nodeText.Value = @"\REGISTRY\USER\apphive";

            XmlNode nodeDRSm = template_xml.GetNodeByID("name", "DriverSimulate");

            XmlNode nodeDriver = null;
            XmlNode nodeType = null;
            XmlNode nodeSimulate = null;
            XmlNode nodeDevPath = null;
            XmlNode nodeHide = null;
            // Maps a source drive letter, without a colon, to the letter that replaces it. It
            // feeds both the hidden Simulate entries and the image path rewrite in the vrmap loop.
            Dictionary<string, string> REPLACE_DISK = new Dictionary<string, string>();
            //根据 VHD 创建 DriverSimulate 节点内容
            foreach (String item in VHD.Keys)
            {
                // UNUSED disks get no Simulate entry, while every other state gets one, though
                // only MOUNT disks get a real mapping later.
                if (VHD[item].DiskState != VirtualDiskState.UNUSED)
                {
                    nodeSimulate = template_xml.CreateUserElement(@"Simulate");
                    nodeDriver = template_xml.CreatNodeAndValue(@"Driver", item + @":");
                    string typevalue = null;
                    // Any driver type that is not listed writes an empty Type value.
                    switch (VHD[item].DriverType)
                    {
                        case VirtualDriverType.DISK:
                            typevalue = @"FIXED";
                            break;

                        case VirtualDriverType.REMOVABLE:
                            typevalue = @"REMOVABLE";
                            break;
                        
                        case VirtualDriverType.CDROM:
                            typevalue = @"CDROM";
                            break;

                        default:
                            typevalue = @"";
                            break;
                    }
                    nodeType = template_xml.CreatNodeAndValue(@"Type", typevalue);
                    nodeSimulate.AppendChild(nodeDriver);
                    nodeSimulate.AppendChild(nodeType);

                    // Full-path images get an ImDisk device only for the listed types, so
                    // ISO_FOR_AWAY gets none and is later reached through its file path; entries
                    // that are not full-path always get one.
                    if (VHD[item].IsFullPath)
                    {
                        switch (VHD[item].ImageFileType)
                        {
                            case VirtualImageFileType.ISO_FOR_ADD:
                            case VirtualImageFileType.IMA:
                            case VirtualImageFileType.BND_AND_CUE:
                            case VirtualImageFileType.NRIMG:
                            case VirtualImageFileType.CCDIMG:
                                // For example, UnitNumber 3 gives \Device\ImDisk3.
                                nodeDevPath = template_xml.CreatNodeAndValue(@"DevPath", @"\Device\ImDisk" + VHD[item].UnitNumber);
                                nodeSimulate.AppendChild(nodeDevPath);
                                break;

                            default:
                                break;
                        }

                        bool isHasKey = false;

                        // Deduplicates by replacement letter. Only the first source drive mapped
                        // to a given letter is registered, and a source drive keeps the first
                        // letter it was mapped to.
                        if (REPLACE_DISK.ContainsValue(VHD[item].ReplaceDriverLetter))
                        {
                            isHasKey = true;
                        }

                        if (!isHasKey)
                        {
                            string tmpkey = VHD[item].Path;
                            // IndexOf finds the first backslash and the minus one drops the colon,
                            // so C:\img\a.iso yields C; a path with no backslash gives a negative
                            // length and Substring throws.
                            tmpkey = tmpkey.Substring(0, tmpkey.IndexOf(@"\") - 1);
                            // The ContainsKey check keeps the first letter for a source drive,
                            // since Add would throw on a repeated key.
                            if (!REPLACE_DISK.ContainsKey(tmpkey))
                                REPLACE_DISK.Add(tmpkey, VHD[item].ReplaceDriverLetter);
                        }
                    }
                    else
                    {
                        nodeDevPath = template_xml.CreatNodeAndValue(@"DevPath", @"\Device\ImDisk" + VHD[item].UnitNumber);
                        nodeSimulate.AppendChild(nodeDevPath);
                    }

                    nodeDRSm.AppendChild(nodeSimulate);
                }
            }

            //同时，将驱动器替换情况进行注册
            foreach (string item in REPLACE_DISK.Keys)
            {
                // Each replacement becomes a fixed drive backed by its source drive, with Hide set
                // to TRUE; for example, C mapped to M gives Driver M: with DevPath \??\C:.
                nodeSimulate = template_xml.CreateUserElement(@"Simulate");
                nodeDriver = template_xml.CreatNodeAndValue(@"Driver", REPLACE_DISK[item] + @":");
                nodeType = template_xml.CreatNodeAndValue(@"Type", @"FIXED");
                nodeDevPath = template_xml.CreatNodeAndValue(@"DevPath", @"\??\" + item + @":");
                nodeHide = template_xml.CreatNodeAndValue(@"Hide", @"TRUE");

                nodeSimulate.AppendChild(nodeDriver);
                nodeSimulate.AppendChild(nodeType);
                nodeSimulate.AppendChild(nodeDevPath);
                nodeSimulate.AppendChild(nodeHide);

                nodeDRSm.AppendChild(nodeSimulate);
            }

            //根据 VHD を Vrmap ノードに情報を加える．
            XmlNode nodeFS = template_xml.GetNodeByID("name", "FileSystem");

            // For example, C:\a\b\c\d\e splits into C:, a, b, c, d, e, so parentDiskPath is
            // C:\a\b\c\HD\d; with fewer than five segments, string.Join throws.
            string[] pathArray = vos_path.Split(new char[] { '\\' });
            string parentDiskPath = Path.Combine(string.Join(@"\", pathArray, 0, 4), @"HD", string.Join(@"\", pathArray, 4, 1));

            // A to C never get a vrmap entry; each of D to Z gets one, with a real part only for a
            // mounted disk.
            string[] DriverLetters = new string[] { "D", "E", "F", "G", "H", "I", "J", "K", "L",
            "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V","W", "X", "Y", "Z" };

            foreach (string dl in DriverLetters)
            {
                XmlNode nodeVRV = template_xml.CreateUserElement(@"vrmap");
                XmlNode node_real = template_xml.CreateUserElement(@"real");
                XmlNode node_virtual = template_xml.CreateUserElement(@"virtual");
                XmlNode nodeTmp = null;

                if (VHD.ContainsKey(dl) && VHD[dl].DiskState == VirtualDiskState.MOUNT)
                {
                    nodeTmp = template_xml.CreatNodeAndValue(@"path", @"\??\" + dl + @":");
                    node_virtual.AppendChild(nodeTmp);

                    string pathReal = Path.Combine(parentDiskPath, VHD[dl].DriverLetter);
                    string pathImg = VHD[dl].Path;
                    if (VHD[dl].IsFullPath)
                    {
                        // NULL marks the case where no replacement applies; ContainsKey has
                        // already confirmed the key, so TryGetValue finds it.
                        string replace_letter = "NULL";
                        string replace_key = VHD[dl].Path;
                        replace_key = replace_key.Substring(0, replace_key.IndexOf(@"\") - 1);
                        if (REPLACE_DISK.ContainsKey(replace_key))
                        {
                            try
                            {
                                REPLACE_DISK.TryGetValue(replace_key, out replace_letter);
                            }
                            catch (Exception e)
                            {
                                Logger.S_ErrorFormat(@"ImDisk_CreateXmlScript ERROR:{0}", e.ToString());
                            }
                            if (replace_letter != "NULL")
                            {
                                // Swaps only the first character, the drive letter, so
                                // C:\img\a.iso with C mapped to M becomes M:\img\a.iso.
                                pathImg = replace_letter + pathImg.Substring(1);
                            }
                        }
                    }

                    // ISO_FOR_AWAY points the real side at the image file itself, while the other
                    // listed types point it at the same letter as the virtual side.
                    switch (VHD[dl].ImageFileType)
                    {
                        case VirtualImageFileType.ISO_FOR_AWAY:
                            nodeTmp = template_xml.CreatNodeAndValue(@"path", @"\??\" + pathImg);
                            break;

                        case VirtualImageFileType.ISO_FOR_ADD:
                        case VirtualImageFileType.NRIMG:
                        case VirtualImageFileType.CCDIMG:
                        case VirtualImageFileType.BND_AND_CUE:
                            nodeTmp = template_xml.CreatNodeAndValue(@"path", @"\??\" + dl + @":");
                            break;

                        case VirtualImageFileType.IMA:
                            nodeTmp = template_xml.CreatNodeAndValue(@"path", @"\??\" + dl + @":");
                            break;

                        default:
                            break;

                    }

                    node_real.AppendChild(nodeTmp);
                    nodeVRV.AppendChild(node_virtual);
                    nodeVRV.AppendChild(node_real);
                }
                else
                {
                    // A letter that is absent from VHD or not mounted gets only a virtual part.
                    nodeTmp = template_xml.CreatNodeAndValue(@"path", @"\??\" + dl + @":");
                    node_virtual.AppendChild(nodeTmp);
                    nodeVRV.AppendChild(node_virtual);
                }
                nodeFS.AppendChild(nodeVRV);
            }


            // Creates the file at name, or overwrites it if it already exists.
            XmlWriter writer = XmlWriter.Create(name);
            template_xml.Save(writer);
            writer.Flush();
            writer.Close();
        }//CreateXmlScript

        public static void CreateIniFile(string OutPutPath, string XmlPath, string SwPath)
        {
            // Both files are recreated on each call, since append is false, and are written as
            // UTF-16.
            string xml2bin = Path.Combine(OutPutPath, "XML2Bin.ini");
            string vos = Path.Combine(OutPutPath, "VosBin.ini");

            StreamWriter sw = new StreamWriter(xml2bin, false, System.Text.Encoding.Unicode);
            sw.WriteLine("[FileList]");
            // Strings ignore the :s format specifier, so the line reads XmlPath = SwPath with both
            // values as given.
            sw.WriteLine(string.Format(@"{0:s} = {1:s}", XmlPath, SwPath));
            sw.Close();

            sw = new StreamWriter(vos, false, System.Text.Encoding.Unicode);
            sw.WriteLine("[Directory]");
            sw.WriteLine("[Path]");
            sw.WriteLine("[Defaults]");
            // The wildcard default sends every entry to SwPath, and the other sections stay empty.
            sw.WriteLine("* = " + SwPath);
            sw.WriteLine("[File]");
            sw.Close();
        }

        /// <summary>
        /// input must be the folder that holds XML2Bin.ini, which is the OutPutPath given to
        /// CreateIniFile.
        /// </summary>
        public static void CreateVosScript(string input)
        {
            string setup = Path.Combine(input, "XML2Bin.ini");
            string exepath = Path.Combine(DravaRioDir.GetDravaRioDir("vos"), "VosMakeBin.exe");
            string workpath = DravaRioDir.GetDravaRioDir("vos");

            // Saved so that the original value can be put back once the converter exits.
            string tmpUserProfile = System.Environment.GetEnvironmentVariable("UserProfile");

            // The DravaRioClient variable is set only for the child process to inherit. It points
            // at a per-user Dravario folder, under the configured root or else the system drive.
            if (ConfigurationManager.AppSettings["DravaRioClient"] != null)
            {
                System.Environment.SetEnvironmentVariable("DravaRioClient", Path.Combine(ConfigurationManager.AppSettings["DravaRioClient"], System.Environment.UserName, "Dravario"));
            }
            else
            {
                System.Environment.SetEnvironmentVariable("DravaRioClient", Path.Combine(Environment.UniqueInstance.SysDriveLetter, "SDW", System.Environment.UserName, "Dravario"));
            }

            //临时更改当前用户目录，建立虚拟环境
            if (System.Environment.OSVersion.Version.Major == 6)
            {
                // The fixed profile path makes the converter resolve user folders to the
                // DravaRioUser profile.
                System.Environment.SetEnvironmentVariable("UserProfile", @"C:\Users\DravaRioUser");
            }
            else
            {
                System.Environment.SetEnvironmentVariable("UserProfile", @"C:\Documents and Settings\DravaRioUser");
            }

            // The INI path is quoted so that a folder name with spaces stays a single argument,
            // and the converter runs from its own vos folder.
            System.Diagnostics.Process VosMkBin = Utility.CreateProcess(exepath, string.Format(@"-INI:""{0:S}""", setup), workpath, true);
            // Waits for the converter to finish its output before the environment is restored.
            VosMkBin.WaitForExit();
            VosMkBin.Close();

            //恢复当前用户环境
            System.Environment.SetEnvironmentVariable("UserProfile", tmpUserProfile);
            // Setting the variable to null deletes it, so DravaRioClient exists only while the
            // converter runs.
            System.Environment.SetEnvironmentVariable("DravaRioClient", null);
        }// CreateVosScript
    }//class ScriptManager
}
