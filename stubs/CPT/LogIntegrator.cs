// Plain stand-in for the use-case engine (LI2) of the CPT post-processing library, which correlates
// logs and computes metrics and is not rebuilt here. It reads the run's "*_li2.xlsx" use case: the
// sheet "Intervals" (columns ID, Enter (ns), Exit (ns)) and the sheet "Metrics" (columns Metric ID,
// Value), and puts the UDAS log on the unified time base as it is.
using Qualcomm.CPT.Core;
using Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Intervals;
using Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Metrics.UDAS;
using Qualcomm.CPT.PostProcessing.Data.Logs.UDAS;
using Qualcomm.CPT.PostProcessing.Excel.Parsing;
using Qualcomm.CPT.PostProcessing.Excel.Writing;
using Qualcomm.CPT.PostProcessing.LogIntegrator.SpreadsheetApp;
using Qualcomm.CPT.PostProcessing.Spreadsheets;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Intervals
{
    public class IntervalRequest
    {
        public string ID { get; set; }
        /// <summary>Both the enter and the exit time are known.</summary>
        public bool IsResolved { get; set; }
        public long EnterTimeNanoseconds { get; set; }
        public long ExitTimeNanoseconds { get; set; }
    }
}

namespace Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Metrics.UDAS
{
    public class UdasIntervalMetricRequest
    {
        public string MetricId { get; set; }
        public string ActualValueString { get; set; }
    }
}

namespace Qualcomm.CPT.PostProcessing.Data.Logs.UDAS
{
    public class UdasLogSource
    {
        /// <summary>Where the UDAS log's time zero lies on the unified time base.</summary>
        public long UnifiedTimeOffsetNanoseconds { get; set; }
    }
}

namespace Qualcomm.CPT.PostProcessing.LogIntegrator.SpreadsheetApp
{
    public class LogIntegratorSpreadsheetData
    {
        public Dictionary<string, IntervalRequest> IntervalRequests { get; } = new Dictionary<string, IntervalRequest>();
        public UdasLogSource UdasLogSource { get; } = new UdasLogSource();
        public Dictionary<string, UdasIntervalMetricRequest> UdasIntervalMetricRequests { get; } = new Dictionary<string, UdasIntervalMetricRequest>();
    }
}

namespace Qualcomm.CPT.PostProcessing.LogIntegrator.ExcelApp
{
    public class LogIntegratorExcelApp
    {
        /// <summary>
        /// Reads the use case and writes beside it "<use case>_output.xlsx", the table of the intervals
        /// it resolved; for CPDM that table is also handed back, and written, as the sheet "CPDM".
        /// </summary>
        public StatusResult RunEngineWithExcelAndOutputToExcel(string rootUdasLogDirectoryPath, string qdssLogFilePath, string excelUseCaseFilePath,
            string outputDirectory, out string outputFilePath, out List<string> stateTreeOutputFilePaths, bool outputForCpdm, bool intervalsBreakDown,
            out Dictionary<string, SpreadSheet> cpdmSpreadSheets, out LogIntegratorSpreadsheetData data)
        {
            outputFilePath = null;
            stateTreeOutputFilePaths = new List<string>();
            cpdmSpreadSheets = new Dictionary<string, SpreadSheet>();
            data = new LogIntegratorSpreadsheetData();
            try
            {
                using (SLDocument useCase = new SLDocument(excelUseCaseFilePath))
                {
                    foreach (Dictionary<string, string> row in ReadTable(useCase, "Intervals"))
                    {
                        long enter, exit;
                        bool resolved = TryTime(row["Enter (ns)"], out enter) & TryTime(row["Exit (ns)"], out exit);
                        data.IntervalRequests[row["ID"]] = new IntervalRequest { ID = row["ID"], IsResolved = resolved, EnterTimeNanoseconds = enter, ExitTimeNanoseconds = exit };
                    }
                    foreach (Dictionary<string, string> row in ReadTable(useCase, "Metrics"))
                        data.UdasIntervalMetricRequests[row["Metric ID"]] = new UdasIntervalMetricRequest { MetricId = row["Metric ID"], ActualValueString = row["Value"] };
                }
            }
            catch (Exception e)
            {
                return StatusResult.ErrorFormat("Error reading use case '{0}'.  {1}", excelUseCaseFilePath, e.Message);
            }

            List<IntervalRequest> resolvedRequests = data.IntervalRequests.Values.Where(r => r.IsResolved).ToList();
            SpreadSheet intervals = new SpreadSheet(resolvedRequests.Count + 1, 3);
            intervals.Cells[0, 0].Value = "ID";
            intervals.Cells[0, 1].Value = "Enter (ns)";
            intervals.Cells[0, 2].Value = "Exit (ns)";
            for (int row = 1; row <= resolvedRequests.Count; row++)
            {
                intervals.Cells[row, 0].Value = resolvedRequests[row - 1].ID;
                intervals.Cells[row, 1].Value = resolvedRequests[row - 1].EnterTimeNanoseconds.ToString();
                intervals.Cells[row, 2].Value = resolvedRequests[row - 1].ExitTimeNanoseconds.ToString();
            }

            Dictionary<string, SpreadSheet> output = new Dictionary<string, SpreadSheet> { { "Intervals", intervals } };
            if (outputForCpdm)
                output["CPDM"] = cpdmSpreadSheets["CPDM"] = intervals;

            outputFilePath = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(excelUseCaseFilePath) + "_output.xlsx");
            return new ExcelWorkbookWriter().WriteWorkBook(outputFilePath, output);
        }

        /// <summary>The rows under a sheet's header row, each by column name; none where the sheet is missing.</summary>
        private static List<Dictionary<string, string>> ReadTable(SLDocument document, string sheetName)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            SpreadSheet sheet;
            if (!document.SelectWorksheet(sheetName) || new ExcelSpreadsheetParser().ParseSpreadsheet(document, false, out sheet).HasError)
                return rows;

            for (int row = 1; row < sheet.Cells.GetLength(0); row++)
            {
                Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int column = 0; column < sheet.Cells.GetLength(1); column++)
                    values[sheet.Cells[0, column].Value.Trim()] = sheet.Cells[row, column].Value.Trim();
                if (values.Values.Any(v => v.Length > 0))
                    rows.Add(values);
            }
            return rows;
        }

        private static bool TryTime(string text, out long nanoseconds)
        {
            double value;
            bool parsed = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            nanoseconds = parsed ? (long)value : -1;
            return parsed;
        }
    }
}
