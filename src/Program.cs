using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;

namespace ReadCanadianFedCorpsXml
{
    class Program
    {
        // Takes two arguments, path to directory containing XML files and output directory
        static void Main(string[] args)
        {
            DataSet ds = new DataSet();

            string[] files = Directory.GetFiles(args[0]);

            foreach(string f in files)
            {
                FileInfo fi = new FileInfo(f);
                // Text before the first dot names the output subfolder, so "corp.2020.xml" and
                // "corp.xml" both write into "corp" and can overwrite each other's tables.
                string type = fi.Name.Split('.')[0];

                // Reset clears tables and schema from the previous file; without it tables would
                // accumulate and earlier files' rows would be rewritten.
                ds.Reset();
                // DTDs are refused and no resolver is set, so external entities are never fetched.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(f, settings))
                {
                    ds.ReadXml(reader);
                }

                foreach(DataTable t in ds.Tables)
                {
                    ConvertToDelimited(t, args[1], type);
                }
            }
        }

        static private void ConvertToDelimited(DataTable dt, string outDir, string name)
        {
            string outPath = Path.Combine(outDir, name);

            if(!Directory.Exists(outPath))
            {
                Directory.CreateDirectory(outPath);
            }

            using (StreamWriter sw = new StreamWriter(Path.Combine(outPath, dt.TableName + ".txt")))
            {
                IEnumerable<string> columnNames = dt.Columns.OfType<DataColumn>().Select(c => c.ColumnName);
                sw.WriteLine(string.Join("\t", columnNames));

                foreach(DataRow row in dt.Rows)
                {
                    // Backslash, tab and line breaks inside a field are escaped as \\, \t, \n and \r,
                    // so each row stays on one line with its columns in place.
                    sw.WriteLine(string.Join("\t", row.ItemArray.Select(v => v.ToString().Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"))));
                }

                sw.Flush();
            }
        }
    }
}
