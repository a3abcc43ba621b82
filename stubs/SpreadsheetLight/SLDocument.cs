// Stand-in for SpreadsheetLight (not served by any registry here), built on ClosedXML: the members
// of SLDocument, SLStyle and SLTextImportOptions that src/ calls, working on the selected sheet.
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SpreadsheetLight
{
    public class SLDocument : IDisposable
    {
        private readonly XLWorkbook workbook;

        /// <summary>The sheet that cell reads and writes go to.</summary>
        internal IXLWorksheet SelectedWorksheet { get; private set; }

        public SLDocument(string filePath) : this(new XLWorkbook(filePath)) { }

        public SLDocument(Stream stream) : this(new XLWorkbook(stream)) { }

        private SLDocument(XLWorkbook workbook)
        {
            this.workbook = workbook;
            SelectedWorksheet = workbook.Worksheets.OrderBy(w => w.Position).First();
        }

        public void Dispose()
        {
            workbook.Dispose();
        }

        public void SaveAs(string filePath)
        {
            workbook.SaveAs(filePath);
        }

        /// <summary>The sheet names in workbook order.</summary>
        public List<string> GetSheetNames()
        {
            return workbook.Worksheets.OrderBy(w => w.Position).Select(w => w.Name).ToList();
        }

        public bool SelectWorksheet(string worksheetName)
        {
            IXLWorksheet sheet;
            if (!workbook.TryGetWorksheet(worksheetName, out sheet))
                return false;
            SelectedWorksheet = sheet;
            return true;
        }

        /// <summary>Adds the sheet at the end and selects it; a name that is taken or invalid is refused.</summary>
        public bool AddWorksheet(string worksheetName)
        {
            if (workbook.Worksheets.Contains(worksheetName))
                return false;
            try
            {
                SelectedWorksheet = workbook.Worksheets.Add(worksheetName);
            }
            catch (ArgumentException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the sheet worksheetName as newWorksheetName. Where that sheet exists already, the copy
        /// takes its place.
        /// </summary>
        public bool CopyWorksheet(string worksheetName, string newWorksheetName)
        {
            IXLWorksheet source, target;
            if (!workbook.TryGetWorksheet(worksheetName, out source))
                return false;
            int position = workbook.Worksheets.Count + 1;
            if (workbook.TryGetWorksheet(newWorksheetName, out target))
            {
                position = target.Position;
                target.Delete();
            }
            source.CopyTo(newWorksheetName, position);
            return true;
        }

        /// <summary>Deletes a sheet other than the selected one.</summary>
        public bool DeleteWorksheet(string worksheetName)
        {
            IXLWorksheet sheet;
            if (!workbook.TryGetWorksheet(worksheetName, out sheet) || sheet == SelectedWorksheet)
                return false;
            sheet.Delete();
            return true;
        }

        public bool SetCellValue(int rowIndex, int columnIndex, string data)
        {
            return SetCell(rowIndex, columnIndex, data);
        }

        public bool SetCellValue(int rowIndex, int columnIndex, double data)
        {
            return SetCell(rowIndex, columnIndex, data);
        }

        public bool SetCellValue(int rowIndex, int columnIndex, bool data)
        {
            return SetCell(rowIndex, columnIndex, data);
        }

        /// <summary>Rows and columns are 1-based: a row or column of 0 or less is refused.</summary>
        private bool SetCell(int rowIndex, int columnIndex, XLCellValue value)
        {
            if (rowIndex < 1 || columnIndex < 1)
                return false;
            SelectedWorksheet.Cell(rowIndex, columnIndex).Value = value;
            return true;
        }

        public SLStyle GetCellStyle(int rowIndex, int columnIndex)
        {
            return new SLStyle();
        }

        /// <summary>Gives the cell the style's fill, keeping the rest of its formatting.</summary>
        public bool SetCellStyle(int rowIndex, int columnIndex, SLStyle style)
        {
            if (rowIndex < 1 || columnIndex < 1)
                return false;
            IXLFill fill = SelectedWorksheet.Cell(rowIndex, columnIndex).Style.Fill;
            fill.PatternType = style.Fill.PatternType;
            fill.BackgroundColor = style.Fill.ForegroundColor;
            return true;
        }

        /// <summary>
        /// Puts the text file's rows and fields into the selected sheet from the anchor cell on; a field
        /// that is a number becomes a number.
        /// </summary>
        public bool ImportText(string textFileName, string anchorCellReference, SLTextImportOptions textImportOptions)
        {
            IXLAddress anchor = SelectedWorksheet.Cell(anchorCellReference).Address;
            char delimiter = textImportOptions.UseCommaDelimiter ? ',' : '\t';
            string[] lines = File.ReadAllLines(textFileName);
            for (int row = 0; row < lines.Length; row++)
            {
                string[] fields = lines[row].Split(delimiter);
                for (int column = 0; column < fields.Length; column++)
                    SelectedWorksheet.Cell(anchor.RowNumber + row, anchor.ColumnNumber + column).Value = NumberOrText(fields[column], CultureInfo.InvariantCulture);
            }
            return true;
        }

        internal static XLCellValue NumberOrText(string text, CultureInfo culture)
        {
            double number;
            if (double.TryParse(text, NumberStyles.Float, culture, out number))
                return number;
            return text;
        }
    }

    public class SLTextImportOptions
    {
        /// <summary>Fields are split at commas rather than at tabs.</summary>
        public bool UseCommaDelimiter { get; set; }
    }

    public class SLStyle
    {
        public SLFill Fill { get; } = new SLFill();
    }

    public class SLFill
    {
        internal XLColor ForegroundColor { get; private set; } = XLColor.NoColor;
        internal XLFillPatternValues PatternType { get; private set; } = XLFillPatternValues.None;

        /// <summary>The colour that a solid fill shows.</summary>
        public void SetPatternForegroundColor(System.Drawing.Color color)
        {
            ForegroundColor = XLColor.FromColor(color);
        }

        public void SetPatternType(PatternValues patternType)
        {
            PatternType = (XLFillPatternValues)Enum.Parse(typeof(XLFillPatternValues), ((IEnumValue)patternType).Value, true);
        }
    }
}
