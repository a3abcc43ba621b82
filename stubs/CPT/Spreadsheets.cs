// Stand-in for the spreadsheet part of the CPT post-processing library (not served by any registry
// here): a grid of text cells, read from the selected sheet of an SLDocument and written to a
// workbook with ClosedXML.
using ClosedXML.Excel;
using Qualcomm.CPT.Core;
using Qualcomm.CPT.PostProcessing.Spreadsheets;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Qualcomm.CPT.PostProcessing.Spreadsheets
{
    public class SpreadsheetCell
    {
        public string Value { get; set; }

        public SpreadsheetCell(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A grid of cells, 0-based; every cell starts empty.
    /// </summary>
    public class SpreadSheet
    {
        public SpreadsheetCell[,] Cells { get; private set; }

        public SpreadSheet(int rows, int columns)
        {
            Cells = new SpreadsheetCell[rows, columns];
            for (int row = 0; row < rows; row++)
                for (int column = 0; column < columns; column++)
                    Cells[row, column] = new SpreadsheetCell("");
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Excel.Parsing
{
    public class ExcelSpreadsheetParser
    {
        /// <summary>
        /// Reads the document's selected sheet from A1 (or from row 2 when the first row is a header)
        /// to its last used cell. Each cell holds the text of its value, "" when blank.
        /// </summary>
        public StatusResult ParseSpreadsheet(SLDocument document, bool firstRowIsHeader, out SpreadSheet spreadsheet)
        {
            IXLWorksheet sheet = document.SelectedWorksheet;
            int firstRow = firstRowIsHeader ? 2 : 1;
            int lastRow = sheet.LastRowUsed() == null ? 0 : sheet.LastRowUsed().RowNumber();
            int lastColumn = sheet.LastColumnUsed() == null ? 0 : sheet.LastColumnUsed().ColumnNumber();

            spreadsheet = new SpreadSheet(Math.Max(0, lastRow - firstRow + 1), lastColumn);
            for (int row = firstRow; row <= lastRow; row++)
                for (int column = 1; column <= lastColumn; column++)
                    spreadsheet.Cells[row - firstRow, column - 1].Value = sheet.Cell(row, column).CachedValue.ToString();

            return StatusResult.Success;
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Excel.Writing
{
    public class ExcelWorkbookWriter
    {
        /// <summary>
        /// Writes one sheet per entry, in order. A cell whose text is a number is written as a number,
        /// so that the workbook can be charted.
        /// </summary>
        public StatusResult WriteWorkBook(string filePath, Dictionary<string, SpreadSheet> spreadsheets)
        {
            try
            {
                using (XLWorkbook workbook = new XLWorkbook())
                {
                    foreach (KeyValuePair<string, SpreadSheet> pair in spreadsheets)
                    {
                        IXLWorksheet sheet = workbook.Worksheets.Add(pair.Key);
                        SpreadsheetCell[,] cells = pair.Value.Cells;
                        for (int row = 0; row < cells.GetLength(0); row++)
                            for (int column = 0; column < cells.GetLength(1); column++)
                                if (!string.IsNullOrEmpty(cells[row, column].Value))
                                    sheet.Cell(row + 1, column + 1).Value = SLDocument.NumberOrText(cells[row, column].Value, CultureInfo.CurrentCulture);
                    }
                    workbook.SaveAs(filePath);
                }
            }
            catch (Exception e)
            {
                return StatusResult.ErrorFormat("Error writing workbook '{0}'.  {1}", filePath, e.Message);
            }
            return StatusResult.Success;
        }
    }
}
