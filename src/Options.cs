/*
 * Carries the settings for one run: the test suite directory, an optional single test case path,
 * the Excel template path, and switches for interval breakdowns, manual breakdowns and output
 * targets.
 */
using Microsoft.Office.Interop.Excel;
using Qualcomm.CPT.Core;
using Qualcomm.CPT.PostProcessing.Data.Engine.Requests;
using Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Intervals;
using Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Metrics.UDAS;
using Qualcomm.CPT.PostProcessing.Data.Engine.Results;
using Qualcomm.CPT.PostProcessing.Data.Logs.UDAS;
using Qualcomm.CPT.PostProcessing.Data.Logs.UDAS.Parsing;
using Qualcomm.CPT.PostProcessing.Data.Waveforms;
using Qualcomm.CPT.PostProcessing.Dump.ClockFreq;
using Qualcomm.CPT.PostProcessing.Dump.GDHS;
using Qualcomm.CPT.PostProcessing.Dump.PLL;
using Qualcomm.CPT.PostProcessing.Dump.Scores;
using Qualcomm.CPT.PostProcessing.Excel.Parsing;
using Qualcomm.CPT.PostProcessing.Excel.Writing;
using Qualcomm.CPT.PostProcessing.LogIntegrator.SpreadsheetApp;
using SpreadsheetLight;
using System;
using System.Collections.Concurrent;

namespace DB_BD_Data_Parser
{
    public class Options
    {
        public string TestSuiteDirectory { get; set; }
        /// <summary>
        /// Per the usage text this comes from -tcpath and selects a single use case; null means
        /// none was given.
        /// </summary>
        public string TestCasePath { get; set; }
        /// <summary>
        /// Path of the Excel template named by -template in the usage text.
        /// </summary>
        public string TemplateFilePath{ get; set; }
        public Boolean IntervalsBreakDown { get; set; }
        public Boolean OutputForCpdm { get; set; }
        public Boolean OutputForQute { get; set; }

        public Boolean ManualBreakDown { get; set; }
        /// <summary>
        /// Every switch starts false and TestCasePath null, so only the flags that are passed turn
        /// features on; TestSuiteDirectory and TemplateFilePath stay null until assigned.
        /// </summary>
        public Options()
        {
            IntervalsBreakDown = false;
            OutputForCpdm = false;
            OutputForQute = false;
            TestCasePath = null;
            ManualBreakDown = false;
        }
    }


}
