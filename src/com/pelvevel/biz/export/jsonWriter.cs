using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.export
{
    /// <summary>
    /// Writes the rows as JSON objects ({reportName}.json in the folder): an array of objects of
    /// field name to value.
    /// </summary>
    public class jsonWriter : ReportWriter
    {
        public jsonWriter(string directory, string reportName)
            : base(directory, reportName)
        {
        }

        protected override string Extension => ".json";

        protected override void WriteFileStart()
        {
            output.Write("[");
        }

        protected override void WriteValues(IList<string> fieldNames, IList<string> values)
        {
            JObject row = new JObject();
            for (int i = 0; i < fieldNames.Count; i++)
            {
                row[fieldNames[i]] = values[i];
            }
            output.WriteLine((linesInFile == 0 ? string.Empty : ",") + row.ToString(Formatting.None));
        }

        protected override void WriteFileEnd()
        {
            output.Write("]");
        }
    }
}
