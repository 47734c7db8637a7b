/*
 * Tests the script builder and the Template XML wrapper, each in a fresh VE folder from VETests.
 * BuildScript must throw yet leave both ini files written in Data, and a Template built from a
 * string must find nodes by attribute and save grafted nodes.
 */
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Dravario.Win32;
using Xunit;

namespace Dravario.VOS.Tests
{
    public class ScriptTests : VETests
    {
        [Fact]
        public void BuildScriptWritesBothIniFilesThenStopsAtTheTemplate()
        {
            // The call must fail with SecurityException, but only after both ini files exist for
            // the asserts below to read.
            Assert.Throws<SecurityException>(() =>
                VosManager.BuildScript(VEPath, "share", "userhive", new Dictionary<string, VirtualHardware>()));

            string xml = Path.Combine(DravaRioDir.GetDravaRioDir("config"), "Default.xml");
            string sw = Path.Combine(DataPath, "Default.sw");
            // Both ini files are read as UTF-16, so lines compare exactly.
            Assert.Equal(new[] { "[FileList]", xml + " = " + sw },
                         File.ReadAllLines(Path.Combine(DataPath, "XML2Bin.ini"), Encoding.Unicode));
            Assert.Equal(new[] { "[Directory]", "[Path]", "[Defaults]", "* = " + sw, "[File]" },
                         File.ReadAllLines(Path.Combine(DataPath, "VosBin.ini"), Encoding.Unicode));
        }

        [Fact]
        public void TemplateFindsTheFirstMatchBelowTheRootAndSavesNewNodes()
        {
            Template template = new Template("<?xml version=\"1.0\"?><vos id=\"p1\"><module name=\"FileSystem\">" +
                                             "<path id=\"p1\">first</path></module><path id=\"p1\">later</path></vos>");

            Assert.Equal("vos", template.Root.Name);
            // The root also has id p1, yet "first" comes back, so the root is skipped and document
            // order picks the match.
            Assert.Equal("first", template.GetNodeByID("id", "p1").InnerText);
            // No match gives null, not an exception.
            Assert.Null(template.GetNodeByID("id", "p9"));

            XmlNode vrmap = template.Vrmap();
            XmlNode real = template.Real();
            // Nested as path, real, vrmap, module, so the XPath after reload finds it.
            real.AppendChild(template.Path(@"\??\D:"));
            vrmap.AppendChild(real);
            template.GetNodeByID("name", "FileSystem").AppendChild(vrmap);
            string file = Path.Combine(VEPath, "Default.xml");
            template.Save(file);

            XmlDocument saved = new XmlDocument();
            saved.Load(file);
            Assert.Equal(@"\??\D:", saved.SelectSingleNode("/vos/module/vrmap/real/path").InnerText);
        }
    }
}
