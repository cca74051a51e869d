// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program, not rebuilt here).
// The framework compiles against it for ReportWindow.CreateExcelFile, an Excel-automation export nothing calls
// ("Open In Excel" writes an .xlsx with EPPlus). It keeps the cells written to it and SaveAs writes them to the file
// as tab-separated text. Only the members the framework calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public class Application
    {
        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        public _Workbook Add(object template) => new _Workbook();
    }

    public class _Workbook
    {
        readonly _Worksheet sheet = new _Worksheet();
        public object ActiveSheet => sheet;

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
                           object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru,
                           object textCodepage, object textVisualLayout, object local)
        {
            File.WriteAllText(filename.ToString(), sheet.Cells.ToText(), Encoding.UTF8);
        }

        public void Close(object saveChanges, object filename, object routeWorkbook) { }
    }

    public class _Worksheet
    {
        public Range Cells { get; } = new Range();
    }

    public class Range
    {
        readonly Dictionary<(int, int), object> cells = new Dictionary<(int, int), object>();

        public object this[object row, object column]
        {
            get { cells.TryGetValue(((int)row, (int)column), out object value); return value; }
            set { cells[((int)row, (int)column)] = value; }
        }

        internal string ToText()
        {
            if (cells.Count == 0) return "";
            int rows = cells.Keys.Max(k => k.Item1), columns = cells.Keys.Max(k => k.Item2);
            var text = new StringBuilder();
            for (int r = 1; r <= rows; r++)
                text.AppendLine(string.Join("\t", Enumerable.Range(1, columns).Select(c => this[r, c]?.ToString() ?? "")));
            return text.ToString();
        }
    }
}
