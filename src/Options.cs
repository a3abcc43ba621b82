using Microsoft.Office.Interop.Excel;
using Talvavan.CPT.Core;
using Talvavan.CPT.PostProcessing.Data.Engine.Requests;
using Talvavan.CPT.PostProcessing.Data.Engine.Requests.Intervals;
using Talvavan.CPT.PostProcessing.Data.Engine.Requests.Metrics.UDAS;
using Talvavan.CPT.PostProcessing.Data.Engine.Results;
using Talvavan.CPT.PostProcessing.Data.Logs.UDAS;
using Talvavan.CPT.PostProcessing.Data.Logs.UDAS.Parsing;
using Talvavan.CPT.PostProcessing.Data.Power;
using Talvavan.CPT.PostProcessing.Data.Waveforms;
using Talvavan.CPT.PostProcessing.Dump.ClockFreq;
using Talvavan.CPT.PostProcessing.Dump.GDHS;
using Talvavan.CPT.PostProcessing.Dump.PLL;
using Talvavan.CPT.PostProcessing.Dump.Scores;
using Talvavan.CPT.PostProcessing.Excel.Parsing;
using Talvavan.CPT.PostProcessing.Excel.Writing;
using Talvavan.CPT.PostProcessing.LogIntegrator.SpreadsheetApp;
using SpreadsheetLight;
using System;
using System.Collections.Concurrent;
using DataCell = Talvavan.CPT.PostProcessing.Excel.Parsing.DataCell;
using Sheet = Talvavan.CPT.PostProcessing.Excel.Parsing.Sheet;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace DB_BD_Data_Parser
{
    /// <summary>
    /// Parsed command-line settings for one run. Every flag starts false and TestCasePath starts
    /// null, so a run given only the directory and template handles the whole suite with no
    /// breakdowns.
    /// </summary>
    public class Options
    {
        public string TestSuiteDirectory { get; set; }
        public string TestCasePath { get; set; }
        /// <summary>
        /// Path of the Excel template that is filled to produce the report.
        /// </summary>
        public string TemplateFilePath{ get; set; }
        public Boolean IntervalsBreakDown { get; set; }
        public Boolean OutputForCpdm { get; set; }
        public Boolean OutputForQute { get; set; }

        public Boolean ManualBreakDown { get; set; }
        public Options()
        {
            IntervalsBreakDown = false;
            OutputForCpdm = false;
            OutputForQute = false;
            // Null means no single test case was named, and the whole suite directory is
            // processed.
            TestCasePath = null;
            ManualBreakDown = false;
        }
    }


}
