/*
 * Tests run the program's entry point in-process on XML files written to a fresh temporary folder,
 * then read back the tab-separated tables it writes for each input file. Run fills the input
 * folder and passes the input and output paths to Main. Files lists one output subfolder's file
 * names in sorted order.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Xunit;

namespace ReadCanadianFedCorpsXml
{
    public class ProgramTests
    {
        readonly string Root = Directory.CreateTempSubdirectory().FullName;
        string Out => Path.Combine(Root, "out");

        void Run(params (string Name, string Xml)[] files)
        {
            Directory.CreateDirectory(Path.Combine(Root, "in"));
            foreach (var (name, xml) in files)
            {
                File.WriteAllText(Path.Combine(Root, "in", name), xml);
            }
            string[] args = { Path.Combine(Root, "in"), Out };
            // DoNotWrapExceptions lets an exception from Main surface as itself rather than as
            // TargetInvocationException, so Assert.Throws<XmlException> can match it.
            Assembly.Load("ReadCanadianFedCorpsXml").EntryPoint.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args }, null);
        }

        string[] Files(string folder)
        {
            return Directory.GetFiles(Path.Combine(Out, folder)).Select(Path.GetFileName).Order().ToArray();
        }

        [Fact]
        public void WritesEachFilesTablesIntoItsOwnFolder()
        {
            Run(("corps.xml", "<corps><corp id=\"1\"><name>Acme</name><address><city>Ottawa</city></address></corp><corp id=\"2\"><name>Be\\ta\tCo\nLtd</name></corp></corps>"),
                ("codes.2020.xml", "<codes><code><key>1</key><text>Active</text></code></codes>"));

            Assert.Equal(new[] { "address.txt", "corp.txt" }, Files("corps"));
            // Backslash, tab and newline in text come out escaped; corp_Id numbers corps 0 and 1
            // in document order.
            Assert.Equal(new[] { "name\tcorp_Id\tid", "Acme\t0\t1", "Be\\\\ta\\tCo\\nLtd\t1\t2" }, File.ReadAllLines(Path.Combine(Out, "corps", "corp.txt")));
            Assert.Equal(new[] { "city\tcorp_Id", "Ottawa\t0" }, File.ReadAllLines(Path.Combine(Out, "corps", "address.txt")));
            // The folder name stops at the first dot, so codes.2020.xml maps to codes.
            Assert.Equal(new[] { "code.txt" }, Files("codes"));
            Assert.Equal(new[] { "key\ttext", "1\tActive" }, File.ReadAllLines(Path.Combine(Out, "codes", "code.txt")));
        }

        [Fact]
        public void RefusesDtdAndWritesNothing()
        {
            Assert.Throws<XmlException>(() => Run(("a.xml", "<!DOCTYPE a [<!ENTITY e \"x\">]><a><b>&e;</b></a>")));
            // The DTD is rejected before the output folder exists.
            Assert.False(Directory.Exists(Out));
        }
    }
}
