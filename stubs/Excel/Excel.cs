// Plain stand-in for the Excel host program (Microsoft.Office.Interop.Excel): Excel is not rebuilt.
// It lets src/ open, save and close its output workbook; the file stays as SpreadsheetLight saved it,
// and no formula is recalculated.
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public bool Visible { get; set; }
        public bool CalculateBeforeSave { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit() { }
    }

    public class Workbooks
    {
        /// <summary>Opens the workbook at Filename; the other arguments are Excel's options.</summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            if (!File.Exists(Filename))
                throw new FileNotFoundException("Excel cannot find the workbook.", Filename);
            return new Workbook();
        }
    }

    public class Workbook
    {
        public void Save() { }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook) { }
    }
}
