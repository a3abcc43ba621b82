/*
 * Turns a directory of power-test results into Excel workbooks from the command line.
 * Run(string[]) fills the static options through ParseArguments. Run(Options) then reads an
 * optional top-level metrics.json, gathers a TestCaseData per test case in one of three directory
 * layouts, and logs item counts. Power rail statistics come from UDAS logs, taken either over the
 * whole log or over intervals resolved from an *_li2.xlsx use case. Clock, GDHS and PLL state come
 * from text dumps. A generic dumps.xlsx is built next, and when a template is given the Populate
 * methods fill a timestamped copy of it, which Excel then recalculates and saves.
 */
using Microsoft.Office.Interop.Excel;
using Qualcomm.CPT.Core;
using Qualcomm.CPT.PostProcessing.Data.Engine;
using Qualcomm.CPT.PostProcessing.Data.Engine.Requests.Metrics.UDAS;
using Qualcomm.CPT.PostProcessing.Data.Engine.Results;
using Qualcomm.CPT.PostProcessing.Data.Logs.UDAS;
using Qualcomm.CPT.PostProcessing.Data.Logs.UDAS.Parsing;
using Qualcomm.CPT.PostProcessing.Data.Time;
using Qualcomm.CPT.PostProcessing.Data.Waveforms;
using Qualcomm.CPT.PostProcessing.Dump.ClockFreq;
using Qualcomm.CPT.PostProcessing.Dump.GDHS;
using Qualcomm.CPT.PostProcessing.Dump.Metrics;
using Qualcomm.CPT.PostProcessing.Dump.PLL;
using Qualcomm.CPT.PostProcessing.Dump.Scores;
using Qualcomm.CPT.PostProcessing.Excel.Parsing;
using Qualcomm.CPT.PostProcessing.Excel.Writing;
using Qualcomm.CPT.PostProcessing.LogIntegrator.ExcelApp;
using Qualcomm.CPT.PostProcessing.LogIntegrator.SpreadsheetApp;
using Qualcomm.CPT.PostProcessing.Spreadsheets;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace DB_BD_Data_Parser
{
    /// <summary>
    /// Static, so the parsed options and the TestData_ counter in caseNumbers last for the whole
    /// process; nothing here resets them between calls to Run.
    /// </summary>
    public static class DbBdDataParser
    {
        #region ================= FIELDS =================

        /// <summary>
        /// Assigned only by Run(string[]) through the out parameter of ParseArguments.
        /// GetTestCaseDatasByPath reads TestSuiteDirectory from here to build run keys, so the
        /// manual breakdown path needs this field set before it runs.
        /// </summary>
        public static Options options;
        /// <summary>
        /// Returned as the error text whenever a flag that takes a value is the last argument, or
        /// when -dir is absent.
        /// </summary>
        private static string Usage = "DB BD Data Parser command line syntax expects the following command line arguments:\\n\r\n" +
                                "                                1.  Test Suite Directory Path following the '-dir' flag.\\n\r\n" +
                                "                                2.  Excel Template File Path following the '-template' flag.\\n\\n\r\n" +
                                "                                Remember to surround paths in quotes if there are spaces.\\n\r\n" +
                                "                                If you use backslash characters '\\\\' in your paths, make sure that directory paths do not end with a '\\\\'.";

        #endregion

        #region ================= METHODS =================

        /// <summary>
        /// Main code execution method
        /// </summary>
        /// <param name="args">Command line arguments to the application</param>
        /// <returns>Result of execution</returns>
        public static StatusResult Run(string[] args)
        {
            StatusResult result;

            // Options land in the static field so later helpers can read them; a parse error is
            // returned before anything is logged or read from disk.
            result = ParseArguments(args, out options);

            if (result.HasError)
                return result;

            // The Options overload does the work; this overload only adds argument parsing in
            // front of it.
            return Run(options);
        }

        /// <summary>
        /// Parses the command line arguments.  
        /// </summary>
        /// <param name="args">The command line arguments</param>
        /// <returns>The result of argument parsing</returns>
        static StatusResult ParseArguments(string[] args, out Options options)
        {
            // A fresh Options on each call. Switches are compared after Trim and ToLower, so '-DIR
            // ' matches, and unrecognised arguments fall through the switch with no error.
            options = new Options();

            for(int i = 0; i < args.Length; i++)
            {
                switch (args[i].Trim().ToLower())
                {
                    case "-dir":
                        // The pre-increment takes the next argument as the value. For args
                        // {"-dir"}, i becomes 1, which is not below Length 1, so Usage is
                        // returned. A repeated flag overwrites the earlier value, and a value that
                        // looks like a flag is still taken as the value.
                        if (++i < args.Length)
                            options.TestSuiteDirectory = args[i];
                        else
                            return StatusResult.Error(Usage);
                        break;

                    case "-tcpath":
                        if (++i < args.Length)
                            options.TestCasePath = args[i];
                        else
                            return StatusResult.Error(Usage);
                        break;

                    case "-template":
                        if (++i < args.Length)
                            options.TemplateFilePath = args[i];
                        else
                            return StatusResult.Error(Usage);
                        break;
                    // The remaining flags are plain switches and take no following argument.
                    case "-intervalsbreakdown":
                        options.IntervalsBreakDown = true;
                        break;
                    case "-cpdm":
                        options.OutputForCpdm = true;
                        break;
                    case "-qute":
                        options.OutputForQute = true;
                        break;
                    case "-manual":
                        options.ManualBreakDown = true;
                        break;
                }
            }

            //make sure we have all the required arguments
            if (options.TestSuiteDirectory == null)
                return StatusResult.Error(Usage);

            // Only -dir is required. Without a template the run still writes the generic workbook
            // and skips PopulateTemplateExcelSheet.
            if (options.TemplateFilePath == null)
                Log.Warning.WriteLine("No template file provided, will only output to generic excel file");

            return StatusResult.Success;
        }

        /// <summary>
        /// Runs the specified arguments.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>StatusResult.</returns>
        static StatusResult Run(Options options)
        {
            // Logs the environment and arguments, collects test case data in one of three modes,
            // then writes the generic workbook and, when a template path is set, the filled
            // template.
            StatusResult result;

            //log application level stuff
            Log.Header("Application Details");
            Log.WriteLineFormat("Dashboard Breakdown Data Parser {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // The linker timestamp helper is called twice, once for the date and once for the
            // time.
            Log.WriteLineFormat("Built {0} {1}", InstallationUtility.RetrieveLinkerTimestamp().ToLongDateString(), InstallationUtility.RetrieveLinkerTimestamp().ToLongTimeString());
            Log.NewLine();

            //log any important information about the responsible team
            Log.Header("Support");
            Log.WriteLineFormat("Wiki: https://wiki.example/parser");
            Log.NewLine();

            //log the system requirements
            Log.Header("System Requirements");
            Log.WriteLineFormat("1. Microsoft Excel 2010 or higher.  (Full install, not just the viewer)");
            Log.WriteLineFormat("2. Microsoft .NET Framework 4.0 or higher");
            Log.WriteLineFormat("3. Little Endian CPU Architecture.  (Most Intel Processors are Little Endian)");
            Log.NewLine();

            //log the execution environment
            Log.Header("Execution Environment");
            Log.WriteLine("Date: " + DateTime.Now.ToString());
            Log.WriteLine("Machine: " + Environment.MachineName);
            Log.WriteLine("User: " + WindowsIdentity.GetCurrent().Name);
            Log.WriteLineFormat("OS: {0} ({1})", Environment.OSVersion, Environment.Is64BitOperatingSystem ? "64 Bit" : "32 Bit");
            Log.WriteLineFormat("CPU: {0} Cores ({1} Endian)", Environment.ProcessorCount, BitConverter.IsLittleEndian ? "Little" : "Big");
            // This only reports whether Excel is installed and does not stop the run. A missing
            // Excel shows up later as an error from the COM step in PopulateTemplateExcelSheet.
            Log.WriteLineFormat("Excel: {0}", InstallationUtility.IsExcelInstalled() ? "Installed" : "Not Installed");
            Log.NewLine();

            //log the input arguments
            Log.Header("Input Arguments");
            Log.WriteLineFormat("Test Suite Directory: '{0}'", options.TestSuiteDirectory);
            Log.WriteLineFormat("Template File: '{0}'", options.TemplateFilePath);
            Log.WriteLineFormat("Test Case Path: '{0}'", options.TestCasePath);
            Log.WriteLineFormat("Intervals Breakdown: '{0}'", options.IntervalsBreakDown);
            Log.WriteLineFormat("CPDM Output: '{0}'", options.OutputForCpdm);
            Log.WriteLineFormat("QUTE Output: '{0}'", options.OutputForQute);
            Log.WriteLineFormat("Manual Breakdown: '{0}'", options.ManualBreakDown);
            Log.NewLine();

            Log.Header("Collecting Test Suite Information");
            Dictionary<string, TestCaseData> testCaseDatas; //for generic excel stuff
            // Set only in manual mode. Downstream it makes power rail tabs use the bare test case
            // ID, and it makes the generic workbook hold only the Summary sheet.
            bool needTestIDOnly = false;

            //Parsing test suite metrics
            //metricData will be used if outputForQute is true
            JsonMetricData metricData;
            // Runs before any test case scan. It fails only when the suite directory is missing,
            // which also stops the run. A missing or unreadable metrics file leaves metricData
            // null, which affects only the QUTE dashboard.
            result = GetTestSuiteMetrics(options.TestSuiteDirectory, out metricData);
            if (result.HasError) return result;

            //manual breakdown 
            if ( options.ManualBreakDown == true )
            {
                // Manual mode walks the whole directory tree looking for UDAS folders and ignores
                // -tcpath; -intervalsbreakdown, -cpdm and -qute do not change how its data is
                // gathered.
                needTestIDOnly = true;
                // Created here because GetTestCaseDatasByPath takes the dictionary by ref and adds
                // to it while recursing. The case-insensitive comparer matches the one the other
                // modes use.
                testCaseDatas = new Dictionary<string, TestCaseData>(StringComparer.InvariantCultureIgnoreCase);
                result = GetTestCaseDatasByPath(options.TestSuiteDirectory, ref testCaseDatas);
                if (result.HasError) return result;
            }
            else
            {
                // With -tcpath only that run folder is parsed, and the name of its parent folder
                // becomes the single test case ID.
                if (options.TestCasePath != null)
                {
                    if (Directory.Exists(options.TestCasePath))
                    {
                        result = GetTestCaseDataForSingleRun(options.TestSuiteDirectory, options.TestCasePath, options.IntervalsBreakDown, options.OutputForCpdm, options.OutputForQute, out testCaseDatas);

                        if (result.HasError) return result;
                    }
                    else
                        return StatusResult.Error("The provided testcase paths " + options.TestCasePath + " does not exist.");
                }
                else
                {
                    // Default mode: each subfolder of the suite is a test case, and each of its
                    // subfolders is a run or a dumps folder.
                    result = GetTestCaseDatas(options.TestSuiteDirectory, options.IntervalsBreakDown, options.OutputForCpdm, options.OutputForQute, out testCaseDatas);

                    if (result.HasError) return result;
                }
            }

            //log a breakdown of all the input files, this also uses the test case datas for generic excel as well
            foreach (string testCaseId in testCaseDatas.Keys)
            {
                // Counts are logged per test case. Power run counts include the '_VirtualMetrics'
                // entries that use-case parsing adds alongside real runs.
                TestCaseData testCaseData = testCaseDatas[testCaseId];

                Log.Header(testCaseData.TestCaseId);
                Log.WriteLine("PLL Items - " + (testCaseData.PllDumpItems != null ? testCaseData.PllDumpItems.Count.ToString() : "0"));
                Log.WriteLine("GDHS Items - " + (testCaseData.GdhsDumpItems != null ? testCaseData.GdhsDumpItems.Count.ToString() : "0"));
                Log.WriteLine("Clock Items - " + (testCaseData.ClockDumpItems != null ? testCaseData.ClockDumpItems.Count.ToString() : "0"));
                Log.WriteLine("PMU Items - " + (testCaseData.PmuDumpItemPath != null ? "1" : "0"));
                Log.WriteLine("Power Runs - " + (testCaseData.RunToPowerRailItemsMap != null ? testCaseData.RunToPowerRailItemsMap.Count.ToString() : "0"));
                // Each map entry, virtual ones included, logs its own rail count.
                foreach (string run in testCaseData.RunToPowerRailItemsMap.Keys)
                {
                    Log.WriteLine("-" + run + " Power Rails - " + testCaseData.RunToPowerRailItemsMap[run].Count.ToString());
                }
                Log.NewLine();
            }

            //Parsing generic excel sheets for each data.
            result.AddChildErrors(WriteGenericExcelSheet(options.TestSuiteDirectory, testCaseDatas, needTestIDOnly));  //for charting in generic excel

            //Parsing excel template
            if (options.TemplateFilePath != null)
                result.AddChildErrors(PopulateTemplateExcelSheet(options.TemplateFilePath, options.TestSuiteDirectory, options.OutputForQute, testCaseDatas, metricData, needTestIDOnly));

            // result still holds the status of the collection phase. Failures from the generic
            // workbook and from the template are attached to it as child errors, so a failed
            // generic workbook does not prevent the template step.
            return result;
        }


        #region Populating template
        /// <summary>
        /// Fills the run score columns on the template's score tab from the scores parsed for the
        /// 'Results' test case. The tab must be named 'score' after Trim and ToLower. The header
        /// row is the first row holding 'raw results', 'run1', 'run2' and 'run3', and each row
        /// below it names a test in the 'raw results' column.
        /// </summary>
        private static StatusResult PopulateScoresTemplate(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas)
        {
            List<string> sheetNames = doc.GetSheetNames();
            bool sheetFound = false;


            foreach (string sheetName in sheetNames)
            {

                // The first matching sheet is selected, and the parser below reads whichever sheet
                // is currently selected.
                if (sheetName.ToLower().Trim() == "score")
                {
                    sheetFound = true;
                    doc.SelectWorksheet(sheetName);
                    break;
                }
            }

            if (!sheetFound)
                return StatusResult.Error("Template does not contains 'Scores' worksheet");

            ExcelSpreadsheetParser parser = new ExcelSpreadsheetParser();
            SpreadSheet spreadsheet;
            // The selected sheet becomes a 0-based cell grid, and every row and column index below
            // refers to it.
            StatusResult result = parser.ParseSpreadsheet(doc, false, out spreadsheet);

            if (result.HasError)
                return StatusResult.ErrorFormat("Error populating Scores Template.  {0}", result.ToString());

            int headerRow = -1;
            int rawResultColumn = -1;
            int run1Column = -1;
            int run2Column = -1;
            int run3Column = -1;

            // The four column indexes are reset at the start of each row, so the header must sit
            // wholly on one row; labels spread over two rows are never combined. ToLower is called
            // on each cell's Value with no null check, so this scan relies on every cell holding a
            // string.
            for (int row = 0; row < spreadsheet.Cells.GetLength(0); row++)
            {
                rawResultColumn = -1;
                run1Column = -1;
                run2Column = -1;
                run3Column = -1;

                for (int column = 0; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "raw results")
                        rawResultColumn = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "run1")
                        run1Column = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "run2")
                        run2Column = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "run3")
                        run3Column = column;
                }

                // A header is found only when all four labels share a row, and the scan stops at
                // the first such row. A row reading 'Raw Results | Run1 | Run2 | Run3' in grid
                // columns 1 to 4 gives rawResultColumn 1, run1Column 2, run2Column 3 and
                // run3Column 4.
                if ((rawResultColumn >= 0)&&(run1Column >= 0)&&(run2Column >= 0)&&(run3Column >= 0))
                {
                    headerRow = row;
                    break;
                }
            }

            if (headerRow < 0)
                return StatusResult.ErrorFormat("Error populating Scores Template.  Unable to find Header Row");

            Log.WriteLineFormat("Populating Scores Template For tab '{0}'", "Score");

            // Only a test case folder named "Results" holds scores; without one there is nothing
            // to fill. The lookup is case-insensitive because every caller builds the map with
            // InvariantCultureIgnoreCase.
            if (!testCaseDatas.ContainsKey("Results"))
                return StatusResult.Success;
            // Keyed by run ID, such as 'Run1'. Each value maps a test name to that run's score.
            Dictionary<string, ScoresDumpItem> scoresItemsMap = testCaseDatas["Results"].ScoresItemsMap;

            // Rows under the header are scanned to the end of the parsed grid. Blank or missing
            // test names are skipped and do not end the scan.
            for (int row = headerRow + 1; row < spreadsheet.Cells.GetLength(0); row++)
            {
                if ((spreadsheet.Cells[row, rawResultColumn] == null) ||
                    (spreadsheet.Cells[row, rawResultColumn].Value == null))
                    continue;

                string testCase = spreadsheet.Cells[row, rawResultColumn].Value;

                if (String.IsNullOrWhiteSpace(testCase))
                    continue;

                // Each run writes its score for this test into its own column of the same row.
                foreach (var kvp in scoresItemsMap)
                {
                    string runid = kvp.Key;

                    int setColumn;
                    
                    // Run1 to Run3 use the columns found in the header, and this string comparison
                    // is case-sensitive.
                    if(runid == "Run1")
                    {
                        setColumn = run1Column;
                    }
                    else if(runid == "Run2")
                    {
                        setColumn = run2Column;
                    }else if(runid == "Run3")
                    {
                        setColumn = run3Column;
                    }
                    else
                    {
                        // Later runs are expected to continue rightward after Run3, one column
                        // each. For 'Run5' with run3Column 7, runNum is 5 and setColumn is 5 - 3 +
                        // 7 = 9. A run ID with no trailing digits gives an empty match, which
                        // Convert.ToInt32 rejects with a FormatException.
                        int runNum = Convert.ToInt32(Regex.Match(runid, @"\d+$").Value); //get the RunId int value

                        setColumn = runNum - 3 + run3Column;
                    }
                
                    var scoreitem = scoresItemsMap[runid];

                    // A template row naming a test missing from a run's scores leaves that cell
                    // empty. SLDocument rows and columns are 1-based, while the parsed cell grid
                    // is 0-based, hence the +1.
                    if (scoreitem.TestNameAndScore.ContainsKey(testCase))
                        doc.SetCellValue((row + 1), (setColumn + 1), scoreitem.TestNameAndScore[testCase]);
                }

            }

            Log.NewLine();
            return StatusResult.Success;
        }
        private static StatusResult PopulatePowerRailsTemplates(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas, bool needTestIDOnly = false)
            {
            List<string> sheetNames = doc.GetSheetNames();

            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];
                string runName = null;
                

                // Test cases with no power data, such as ones built only from dumps, get no tabs.
                if ((testCaseData.RunToPowerRailItemsMap == null) || (testCaseData.RunToPowerRailItemsMap.Keys.Count == 0)) //nothing to populate
                    continue;
                foreach (string run in testCaseData.RunToPowerRailItemsMap.Keys)
                {
                    string testCaseName = "";
                    
                    // Manual mode names the tab after the bare test case ID, like 'TestData_3'.
                    if (needTestIDOnly )
                    {
                        testCaseName = testCaseId;
                    } else {
                        // Their values are read further down through the '<run>_VirtualMetrics'
                        // lookup, not as tabs of their own.
                        if (run.Contains("VirtualMetrics"))   //special processing by virtual metrics, this should have already been integrated into the main file in the same directory so just skip
                            continue;
                        
                        // Keys with an underscore come from use-case intervals. For
                        // 'Run2_Phase_id_Sleep' the iteration is '2' from 'Run2', and the '_id_'
                        // branch takes the text after '_id_', giving ' @Sleep (2)'. For
                        // 'Run1_Idle' the second segment gives ' @Idle (1)'.
                        if (run.Contains("_"))
                        {
                            string[] runSplits = run.Split('_');
                            string taskIteration = Regex.Match(runSplits[0], @"\d+$").Value; //get the TaskIteration int value
                            
                            if (run.Contains("_id_"))
                            {
                                runName = " @" + run.Substring(run.IndexOf("_id_") + 4);
                            }
                            else
                                runName = " @" + runSplits[1];

                            runName = runName + " (" + taskIteration + ")";
                        }
                        else
                        {
                            // A plain run key such as 'Run3' becomes ' (3)'. A key with no
                            // trailing digits has no iteration and gets no tab.
                            runName = Regex.Match(run, @"\d+$").Value; //get the TaskIteration int value

                            if ((runName == null) || (runName.Length == 0))  //no task iteration passed in 
                            {
                                continue;
                            }

                            runName = " (" + runName + ")";
                        }
                        
                        // Test case 'lcd04a' with run 'Run3' gives the tab name 'lcd04a (3)'.
                        testCaseName = testCaseId + runName;
                    }

                    //we expect the sheet names to be 30 characters or less
                    if (testCaseName.Length > 30)
                    {
                        // Names over 30 characters are skipped. This keeps the temporary name,
                        // which adds a '$', within Excel's 31-character limit for sheet names.
                        Log.Error.WriteLineFormat("Error populating Power Rails Template For tab '{0}'.  Ensure that the test case name is less than 26 characters long.", testCaseName);
                        continue;
                    }

                    bool sheetFound = false;

                    foreach (string sheetName in sheetNames)
                    {

                        // Existing tabs match without regard to case or surrounding spaces, so a
                        // template can already hold a hand-made tab for a run.
                        if (sheetName.ToLower().Trim() == testCaseName.ToLower().Trim())
                        {
                            sheetFound = true;
                            doc.SelectWorksheet(sheetName);
                            break;
                        }
                    }

                    // With no matching tab, the first sheet named 'template' is cloned under the
                    // run's tab name.
                    if (!sheetFound)
                    {
                        foreach (string sheetName in sheetNames)
                        {
                            if (sheetName.ToLower().Trim() == "template")
                            {
                                if (!sheetNames.Contains(testCaseName))
                                {
                                    //excel does not allow duplicate sheet names
                                    //so first add another new sheet with the same name
                                    //then copy the contents of the template over to the new sheet
                                    doc.AddWorksheet(testCaseName + "$");
                                    // The steps run in a fixed order. A throwaway '<name>$' sheet
                                    // and the target sheet are added, the throwaway is selected
                                    // while the template is copied to the target, and the target
                                    // is selected before the throwaway is deleted.
                                    doc.AddWorksheet(testCaseName);
                                    doc.SelectWorksheet(testCaseName + "$");
                                    doc.CopyWorksheet(sheetName, testCaseName);
                                    doc.SelectWorksheet(testCaseName);
                                    doc.DeleteWorksheet(testCaseName + "$");

                                    //need to reget the sheet names after doing this to move sheets around
                                    sheetNames = doc.GetSheetNames();
                                }
                                else
                                    doc.SelectWorksheet(testCaseName);

                                // sheetNames was read again after cloning, so this confirms the
                                // new tab exists. A failure returns at once and leaves later test
                                // cases unfilled.
                                if (sheetNames.Contains(testCaseName))
                                    sheetFound = true;
                                else
                                    return StatusResult.ErrorFormat("Failed to create test case worksheet '{0}'. Ensure that the test case name is less than 26 characters long", testCaseName);

                                break;
                            }
                        }
                    }
                    // Reached when there is neither a matching tab nor a 'Template' sheet. The
                    // message goes to the console, not the log, and the run is skipped.
                    if (!sheetFound)
                    {
                        Console.WriteLine("Improper Data Input" + 
                            "\nTest case worksheet was not found in the provided template. Try using a generic sheet called 'Template' or create individual worksheets based on the input data, e.g., 'lcd04a (1)' where the number in the paranthesis is the run number");
                        continue;
                    }

                    ExcelSpreadsheetParser parser = new ExcelSpreadsheetParser();
                    SpreadSheet spreadsheet;
                    // Parsed again for every run, because each run may have selected a different
                    // tab or just cloned one.
                    StatusResult result = parser.ParseSpreadsheet(doc, false, out spreadsheet);

                    if (result.HasError)
                    {
                        Log.Error.WriteLineFormat("Error populating Power Rails Template For tab '{0}'.  {1}", testCaseName, result.ToString());
                        continue;
                    }

                    int headerRow = -1;
                    int channelColumn = -1;
                    int vColumn = -1;
                    int iColumn = -1;
                    int pColumn = -1;

                    // Uses the same whole-row header search as the score tab. 'channel', 'v
                    // (volts)', 'i (ma)' and 'power (mw)' must all appear on one row, and cell
                    // values are not checked for null.
                    for (int row = 0; row < spreadsheet.Cells.GetLength(0); row++)
                    {
                        channelColumn = -1;

                        vColumn = -1;
                        iColumn = -1;
                        pColumn = -1;

                        for (int column = 0; column < spreadsheet.Cells.GetLength(1); column++)
                        {
                            if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "channel")
                                channelColumn = column;
                            else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "v (volts)")
                                vColumn = column;
                            else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "i (ma)")
                                iColumn = column;
                            else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "power (mw)")
                                pColumn = column;
                        }

                        if ((channelColumn >= 0)&&(vColumn >= 0)&&(iColumn >= 0)&&(pColumn >= 0))
                        {
                            headerRow = row;
                            break;
                        }
                    }

                    if (headerRow < 0)
                    {
                        Log.Error.WriteLineFormat("Error populating Power Rails Template For tab '{0}'.  Unable to find Header Row", testCaseName);
                        continue;
                    }

                    Log.WriteLineFormat("Populating Power Rails Template For tab '{0}'", testCaseName);

                    // Collects every rail ID written to a row, so the checks after the row loop
                    // can warn about rails that have data but no row.
                    HashSet<string> powerRailNamesEncountered = new HashSet<string>();
                    // Matches the key that ParsePowerRailsWithUseCase builds by appending
                    // '_VirtualMetrics' to a run key. Plain runs have no such entry, so
                    // virtualItems is then null.
                    string virtualMetricKey = run + "_VirtualMetrics";
                    Dictionary<string, DbBdPowerRailItem> powerRailItems = testCaseData.RunToPowerRailItemsMap[run];
                    Dictionary<string, DbBdPowerRailItem> virtualItems = testCaseData.RunToPowerRailItemsMap.ContainsKey(virtualMetricKey) ? testCaseData.RunToPowerRailItemsMap[virtualMetricKey] : null;
    
                    // Each non-blank channel cell below the header drives one lookup. Blank cells
                    // are skipped and do not mark the end of the table.
                    for (int row = headerRow + 1; row < spreadsheet.Cells.GetLength(0); row++)
                    {
                        if ((spreadsheet.Cells[row, channelColumn] == null)||
                            (spreadsheet.Cells[row, channelColumn].Value == null))
                            continue;

                        string channelId = spreadsheet.Cells[row, channelColumn].Value;

                        if (String.IsNullOrWhiteSpace(channelId))
                            continue;

                        // NaN means 'no value yet'. A value still NaN after the lookup leaves its
                        // cell untouched, so any template content there stays.
                        double v = double.NaN;
                        double i = double.NaN;
                        double p = double.NaN;                        

                        // A channel ending in an apostrophe names a virtual rail, which is looked
                        // up only in the virtual map. Otherwise an underscore marks a combined
                        // channel built from several rail IDs, such as '3_7'.
                        bool isVirtualRail = channelId.EndsWith("'");
                        string[] ids = channelId.Split('_');

                        // A virtual rail name that contains underscores still takes the
                        // single-item path, because isVirtualRail is checked first.
                        if ((!isVirtualRail)&&(ids.Length > 1))
                        {
                            // For a combined channel, voltage is the mean over the members that
                            // have a voltage, while current and power are sums over the members
                            // that have them. For '3_7', with rail 3 at 1.8 V, 10 mA, 18 mW and
                            // rail 7 at 1.2 V, 5 mA, 6 mW, the row gets 1.5 V, 15 mA and 24 mW.
                            double Vsum = 0;
                            int count = 0;
                                
                            foreach (string id in ids)
                            {
                                // A missing member is warned about and left out, and the other
                                // members are still combined.
                                if (!powerRailItems.ContainsKey(id))
                                {
                                    Log.Warning.WriteLineFormat("Missing data for power rail with ID='{0}' for Sheet '{1}' at Row '{2}'", id, testCaseName, (row + 1));
                                    continue;
                                }

                                DbBdPowerRailItem item = powerRailItems[id];
                                powerRailNamesEncountered.Add(id);

                                if (!item.AvgV.Equals(double.NaN))
                                {
                                    Vsum += item.AvgV;
                                    count++;
                                }
                                // The NaN check lets the first real value replace NaN, since
                                // adding to NaN would keep the sum NaN.
                                if (i.Equals(double.NaN))
                                {
                                    if (!item.AvgI.Equals(double.NaN))
                                        i = item.AvgI;
                                }
                                else if (!item.AvgI.Equals(double.NaN))
                                    i += item.AvgI;
                                
                                if (p.Equals(double.NaN))
                                {
                                    if (!item.AvgP.Equals(double.NaN))
                                        p = item.AvgP;
                                }
                                else if (!item.AvgP.Equals(double.NaN))
                                    p += item.AvgP;

                            }
                            // count stays 0 when no member had a voltage, which leaves v as NaN.
                            if (count != 0) v = (Vsum / count);
                            
                            // Readings from -0.5 up to 0 inclusive count as zero, and a zeroed
                            // voltage or current also zeroes power. For v = -0.2, i = 12 and p =
                            // -2.4, both v and p become 0. A NaN value fails the range test, so it
                            // stays NaN.
                            if( v != double.NaN)
                            {
                                if (v >= -0.5 && v <= 0)
                                {
                                    v = 0;
                                    p = 0;
                                }
                            }
                            if(i != double.NaN)
                            {
                                if (i >= -0.5 && i <= 0)
                                {
                                    i = 0;
                                    p = 0;
                                }
                            }
                            if(p != double.NaN)
                            {
                                if (p >= -0.5 && p <= 0)
                                    p = 0;
                            }

                        }
                        else
                        {
                            // Plain rail IDs match regardless of case, because
                            // ParsePowerRailsWithinInterval builds those maps case-insensitively.
                            // The virtual map uses the default comparer, so virtual names must
                            // match exactly.
                            DbBdPowerRailItem item = null;

                            if (isVirtualRail)
                            {
                                if (virtualItems != null && virtualItems.ContainsKey(channelId))
                                    item = virtualItems[channelId];
                            }
                            else if (powerRailItems.ContainsKey(channelId))
                                item = powerRailItems[channelId]; //there should be exactly one match for the id of the power rail

                            if (item == null)
                            {
                                Log.Warning.WriteLineFormat("Missing data for power rail with ID='{0}' for Sheet '{1}' at Row '{2}'", channelId, testCaseName, (row + 1));
                                continue;
                            }

                            powerRailNamesEncountered.Add(channelId);

                            // The same clamp as the combined path, applied field by field. Power
                            // is taken only while p is still NaN, so a voltage or current clamped
                            // to zero keeps power at 0. For example, AvgV -0.3 with AvgP 5 writes
                            // V 0 and P 0, and the 5 is ignored.
                            if (!item.AvgV.Equals(double.NaN))
                            {
                                if( item.AvgV >= -0.5 && item.AvgV <= 0)
                                {
                                    v = 0;
                                    p = 0;
                                }
                                else
                                    v = item.AvgV;
                            }
                            if (!item.AvgI.Equals(double.NaN))
                            {
                                if (item.AvgI >= -0.5 && item.AvgI <= 0)
                                {
                                    i = 0;
                                    p = 0;
                                }
                                else
                                    i = item.AvgI;
                            }
                            if (p.Equals(double.NaN)&&(!item.AvgP.Equals(double.NaN)))
                            {
                                if (item.AvgP >= -0.5 && item.AvgP <= 0)
                                {
                                    p = 0;
                                }
                                else
                                    p = item.AvgP;
                            }
                        }

                        // Row and column are shifted by one because SetCellValue is 1-based while
                        // the grid is 0-based. Negative values that survived the clamp, meaning
                        // below -0.5, are written and then given a solid orange fill.
                        if (!v.Equals(double.NaN))
                        {
                            doc.SetCellValue((row + 1), (vColumn + 1), v);
                            if ( v < 0 )
                            {
                                var style = doc.GetCellStyle((row + 1), (vColumn + 1));
                                style.Fill.SetPatternForegroundColor(System.Drawing.Color.Orange);
                                style.Fill.SetPatternType(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid);
                                doc.SetCellStyle((row + 1), (vColumn + 1), style);
                            }
                        }

                        if (!i.Equals(double.NaN))
                        {
                            doc.SetCellValue((row + 1), (iColumn + 1), i);
                            if( i < 0 )
                            {
                                var style = doc.GetCellStyle((row + 1), (iColumn + 1));
                                style.Fill.SetPatternForegroundColor(System.Drawing.Color.Orange);
                                style.Fill.SetPatternType(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid);
                                doc.SetCellStyle((row + 1), (iColumn + 1), style);
                            }
                        }

                        if (!p.Equals(double.NaN))
                        {
                            doc.SetCellValue((row + 1), (pColumn + 1), p);
                            if( p < 0 )
                            {
                                var style = doc.GetCellStyle((row + 1), (pColumn + 1));
                                style.Fill.SetPatternForegroundColor(System.Drawing.Color.Orange);
                                style.Fill.SetPatternType(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid);
                                doc.SetCellStyle((row + 1), (pColumn + 1), style);
                            }
                        }
                    }

                    //now check that we populated all the required power rail items
                    foreach (string id in powerRailItems.Keys)
                    {
                        // Rails in the run that no row named, alone or inside a combined channel,
                        // are reported so gaps in the template are visible.
                        if (!powerRailNamesEncountered.Contains(id))
                            Log.Warning.WriteLineFormat("Missing row for power rail with ID='{0}' for Sheet '{1}'", id, testCaseName);
                    }
                    //and the virtual items
                    if (virtualItems != null)
                    {
                        foreach (string id in virtualItems.Keys)
                        {
                            if (!powerRailNamesEncountered.Contains(id))
                                Log.Warning.WriteLineFormat("Missing row for virtual rail with ID='{0}' for Sheet '{1}'", id, testCaseName);
                        }
                    }

                    Log.NewLine();
                }
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Fills measured clock frequencies into the currently selected sheet, which
        /// PopulateTemplateExcelSheet selects before the call. A cell reading 'clocks' marks the
        /// table: clock names run down its column, test case IDs sit in the row above it, and the
        /// header row holds a 'upm' and 'measured' column pair for each test case.
        /// </summary>
        private static StatusResult PopulateClocksTemplate(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas)
        {
            Log.WriteLine("Populating Clocks Template");

            ExcelSpreadsheetParser parser = new ExcelSpreadsheetParser();
            SpreadSheet spreadsheet;
            StatusResult result = parser.ParseSpreadsheet(doc, false, out spreadsheet);

            if (result.HasError)
                return StatusResult.ErrorFormat("Error populating Clocks Template.  {0}", result.ToString());

            // Both default to 0, but they are used only after headerFound is set.
            int headerRow = 0;
            int headerColumn = 0;
            bool headerFound = false;

            // The scan does not stop at a match, so the last 'clocks' cell in row-major order
            // defines the table.
            for (int row = 0; row < spreadsheet.Cells.GetLength(0); row++)
            {
                for (int column = 0; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    if ((spreadsheet.Cells[row, column].Value != null) && (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "clocks"))
                    {
                        headerRow = row;
                        headerColumn = column;
                        headerFound = true;
                    }
                }
            }

            if (!headerFound)
                return StatusResult.ErrorFormat("No Clocks Table Found");

            // Every row below the header that has a clock name is processed, down to the end of
            // the grid.
            for (int row = headerRow + 1; row < spreadsheet.Cells.GetLength(0); row++)
            {
                if (spreadsheet.Cells[row, headerColumn].Value == null) //no clock name
                    continue;

                string clockName = spreadsheet.Cells[row, headerColumn].Value;

                for (int column = headerColumn + 1; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    // Test case IDs come from the row above the header, so the 'clocks' cell must
                    // not be on the first row; row -1 would be out of range.
                    if (spreadsheet.Cells[headerRow-1, column].Value == null) //no test case
                        continue;

                    string testCaseId = spreadsheet.Cells[headerRow-1, column].Value;

                    // A column is used only when it reads 'upm', its right neighbour reads
                    // 'measured', and its test case ID is a known key. Keys.Contains goes through
                    // the dictionary's own case-insensitive comparer.
                    if ((spreadsheet.Cells[headerRow, column].Value == null) || (spreadsheet.Cells[headerRow, column].Value.Trim().ToLower() != "upm") ||
                       ((spreadsheet.Cells[headerRow, column + 1].Value == null) || (spreadsheet.Cells[headerRow, column + 1].Value.Trim().ToLower() != "measured")) ||
                       (!testCaseDatas.Keys.Contains(testCaseId)))
                        continue;

                    TestCaseData testCaseData = testCaseDatas[testCaseId];

                    if (testCaseData.ClockDumpItems == null)
                        continue;

                    if (!testCaseData.ClockDumpItems.ContainsKey(clockName))
                        continue;

                    // The frequency goes into the 'measured' column. That is grid column + 1, or
                    // 1-based column + 2. With 'upm' at grid column 4, the value lands in Excel
                    // column 6, which is the 'measured' column at grid column 5.
                    doc.SetCellValue((row + 1), (column + 2), testCaseData.ClockDumpItems[clockName].Frequency);
                    // This skip happens only after a write. When nothing is written, the next
                    // column is checked as usual, and a 'measured' cell fails the 'upm' test
                    // anyway.
                    column++; //skip the measured column
                }
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Writes On or Off for each PLL into the currently selected sheet. The last cell reading
        /// 'switch name' marks the table: PLL names run down its column, and test case IDs sit on
        /// the same header row to its right.
        /// </summary>
        private static StatusResult PopulatePllTemplate(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas)
        {
            Log.WriteLine("Populating PLL Template");

            ExcelSpreadsheetParser parser = new ExcelSpreadsheetParser();
            SpreadSheet spreadsheet;
            StatusResult result = parser.ParseSpreadsheet(doc, false, out spreadsheet);

            if (result.HasError)
                return StatusResult.ErrorFormat("Error populating PLL Template.  {0}", result.ToString());

            int headerRow = 0;
            int headerColumn = 0;
            bool headerFound = false;

            for (int row = 0; row < spreadsheet.Cells.GetLength(0); row++)
            {
                for (int column = 0; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    if ((spreadsheet.Cells[row, column].Value != null)&&(spreadsheet.Cells[row, column].Value.ToLower().Trim() == "switch name"))
                    {
                        headerRow = row;
                        headerColumn = column;
                        headerFound = true;
                    }
                }
            }

            if (!headerFound)
                return StatusResult.ErrorFormat("No PLL Table Found");

            for (int row = headerRow + 1; row < spreadsheet.Cells.GetLength(0); row++)
            {
                if (spreadsheet.Cells[row, headerColumn].Value == null) //no pll name
                    continue;

                string pllName = spreadsheet.Cells[row, headerColumn].Value;

                for (int column = headerColumn + 1; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    if (spreadsheet.Cells[headerRow, column].Value == null) //no test case
                        continue;

                    string testCaseId = spreadsheet.Cells[headerRow, column].Value;

                    if (!testCaseDatas.Keys.Contains(testCaseId))
                        continue;

                    TestCaseData testCaseData = testCaseDatas[testCaseId];

                    if (testCaseData.PllDumpItems == null)
                        continue;

                    if (!testCaseData.PllDumpItems.ContainsKey(pllName))
                        continue;

                    // Writes 'On' or 'Off', while the PLL sheet in the generic workbook uses 'ON'
                    // or 'OFF'.
                    doc.SetCellValue((row + 1), (column + 1), (testCaseData.PllDumpItems[pllName].isStateOn ? "On" : "Off"));
                }
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Same layout and rules as the PLL table, found through a 'gdhs' header cell and writing
        /// each block's GDSC power state.
        /// </summary>
        private static StatusResult PopulateGdhsTemplate(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas)
        {
            Log.WriteLine("Populating GDHS Template");

            ExcelSpreadsheetParser parser = new ExcelSpreadsheetParser();
            SpreadSheet spreadsheet;
            StatusResult result = parser.ParseSpreadsheet(doc, false, out spreadsheet);

            if (result.HasError)
                return StatusResult.ErrorFormat("Error populating GDHS Template.  {0}", result.ToString());

            int headerRow = 0;
            int headerColumn = 0;
            bool headerFound = false;

            for (int row = 0; row < spreadsheet.Cells.GetLength(0); row++)
            {
                for (int column = 0; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    if ((spreadsheet.Cells[row, column].Value != null) && (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "gdhs"))
                    {
                        headerRow = row;
                        headerColumn = column;
                        headerFound = true;
                    }
                }
            }

            if (!headerFound)
                return StatusResult.ErrorFormat("No GDHS Table Found");

            for (int row = headerRow + 1; row < spreadsheet.Cells.GetLength(0); row++)
            {
                if (spreadsheet.Cells[row, headerColumn].Value == null) //no gdhs name
                    continue;

                string gdhsName = spreadsheet.Cells[row, headerColumn].Value;

                for (int column = headerColumn + 1; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    if (spreadsheet.Cells[headerRow, column].Value == null) //no test case
                        continue;

                    string testCaseId = spreadsheet.Cells[headerRow, column].Value;

                    if (!testCaseDatas.Keys.Contains(testCaseId))
                        continue;

                    TestCaseData testCaseData = testCaseDatas[testCaseId];

                    if (testCaseData.GdhsDumpItems == null)
                        continue;

                    if (!testCaseData.GdhsDumpItems.ContainsKey(gdhsName))
                        continue;

                    doc.SetCellValue((row + 1), (column + 1), (testCaseData.GdhsDumpItems[gdhsName].IsGdscStatePowerOn ? "On" : "Off"));
                }
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Imports each test case's PMU CSV into a tab named '&lt;test case ID&gt;_p' when the
        /// template has one. A template without that tab gets nothing, and no tab is created.
        /// </summary>
        private static StatusResult PopulatePMUTemplate(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas)
            {
            List<string> sheetNames = doc.GetSheetNames();

            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];

                // Only GetTestCaseDatas sets a PMU path, and it takes it from a run folder whose
                // name ends in 'ForcedDeviceCrash'.
                if (testCaseData.PmuDumpItemPath == null)
                    continue;
                // this is the magic to tell the difference between two regular pmu and one forced crash pmu, append to the testcase id

                string testCaseName = testCaseId + "_p";
                
                foreach (string sheetName in sheetNames)
                {
                    if (sheetName.ToLower().Trim() == testCaseName.ToLower().Trim())
                    {
                        doc.SelectWorksheet(sheetName);

                        SLTextImportOptions opts = new SLTextImportOptions();
                        opts.UseCommaDelimiter = true;
                        // The CSV is imported comma-delimited, starting at cell A1 of that tab.
                        doc.ImportText(testCaseData.PmuDumpItemPath, "A1", opts);
                    }
                }
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Opens the template with SpreadsheetLight and lets each Populate method fill its tabs. It
        /// saves a timestamped copy in the test suite directory, then reopens that copy in Excel
        /// through COM so formulas are recalculated before a final save. Errors inside a fill are
        /// gathered as child errors and do not stop the save. An exception anywhere returns an
        /// error, and the finally block quits Excel, releases the COM objects and disposes the
        /// stream.
        /// </summary>
        private static StatusResult PopulateTemplateExcelSheet(string templateFilePath, string outputDirectory, bool outputForQute, Dictionary<string, TestCaseData> testCaseDatas, JsonMetricData testSuiteDatas, bool needTestIDOnly = false)
        {
           
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Workbook excelWorkbook = null;
            FileStream fileStream = null;

            try
            {
                //populate the template
                Log.Header("Populating Provided Excel Template File");

                //get read/write access to the provided excel template file
                if (!File.Exists(templateFilePath))
                    return StatusResult.ErrorFormat("Error populating Excel template sheet.  Path '{0}' does not exist", templateFilePath);

                // The name gets ' (Output) ' and a 17-digit timestamp, down to milliseconds,
                // before '.xlsx'. For 'Board.xlsx' that gives 'Board (Output) <timestamp>.xlsx'.
                // Replace changes every '.xlsx' in the full path, and a template with another
                // extension keeps its name unchanged.
                string outputFilePath = templateFilePath.Replace(".xlsx", " (Output) " + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx");
                outputFilePath = Path.GetFileName(outputFilePath);
                // Only the file name is kept, and it is placed in outputDirectory. Run passes the
                // test suite directory here, so the template's own folder is left alone.
                outputFilePath = Path.Combine(outputDirectory, outputFilePath);

                SLDocument templateSpreadSheetLightDoc = null;

                List<string> sheetNames;
                StatusResult result;
                
                //original file name possess output name, there has output file already
                if (File.Exists(outputFilePath))
                {
                    // If a file with this exact name already exists, that file is reopened and
                    // filled instead of the template.
                    templateSpreadSheetLightDoc = new SLDocument(outputFilePath);
                }
                else
                {
                    // FileShare.ReadWrite lets the template be read while another program has it
                    // open. The stream stays open until the finally block.
                    fileStream = new FileStream(templateFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    templateSpreadSheetLightDoc = new SLDocument(fileStream);
                }
                sheetNames = templateSpreadSheetLightDoc.GetSheetNames();
                result = new StatusResult();
                
                // Sheets named clocks, pll or gdhs are selected before their fill, since those
                // methods parse whichever sheet is currently selected. The fills that follow find
                // their own tabs by name.
                foreach (string sheetName in sheetNames)
                {
                    switch (sheetName.ToLower().Trim())
                    {
                        case "clocks":
                            templateSpreadSheetLightDoc.SelectWorksheet(sheetName);
                            result.AddChildErrors(PopulateClocksTemplate(templateSpreadSheetLightDoc, testCaseDatas));
                            break;
                        case "pll":
                            templateSpreadSheetLightDoc.SelectWorksheet(sheetName);
                            result.AddChildErrors(PopulatePllTemplate(templateSpreadSheetLightDoc, testCaseDatas));
                            break;
                        case "gdhs":
                            templateSpreadSheetLightDoc.SelectWorksheet(sheetName);
                            result.AddChildErrors(PopulateGdhsTemplate(templateSpreadSheetLightDoc, testCaseDatas));
                            break;
                    }
                }

                // Power rails, PMU, the optional QUTE tab and scores are filled next, in that
                // order, and each selects its own tab. A fill error does not prevent the save
                // below.
                result.AddChildErrors(PopulatePowerRailsTemplates(templateSpreadSheetLightDoc, testCaseDatas, needTestIDOnly));
                result.AddChildErrors(PopulatePMUTemplate(templateSpreadSheetLightDoc, testCaseDatas));

                // The QUTE tab is filled only with -qute; without that flag metricData is not used
                // at all.
                if ( outputForQute )
                    result.AddChildErrors(PopulateQuteDashboardTemplate(templateSpreadSheetLightDoc, testCaseDatas, testSuiteDatas));

                result.AddChildErrors(PopulateScoresTemplate(templateSpreadSheetLightDoc, testCaseDatas));

                //now save it off
                Log.WriteLineFormat("Saving populated template to '{0}'", outputFilePath);

                // The filled workbook is written only to the output path, and the template file on
                // disk is not overwritten.
                templateSpreadSheetLightDoc.SaveAs(outputFilePath);
                templateSpreadSheetLightDoc.Dispose();

                // Excel starts only after SpreadsheetLight has saved and been disposed, so it
                // opens the finished file.
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                if (excelApp == null)
                {
                    return StatusResult.Error("EXCEL could not be started. Check that your office installation and project references are correct.");
                }
                excelApp.Visible = false;
                excelWorkbook = excelApp.Workbooks.Open(outputFilePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                if (excelWorkbook == null)
                    return StatusResult.Error("EXCEL could not open workbook. Check that your office installation and project references are correct.");

                // CalculateBeforeSave makes Excel recompute formulas, including any that read the
                // filled cells, and this Save stores the results.
                excelApp.CalculateBeforeSave = true;
                excelWorkbook.Save();
                excelWorkbook.Close(true, Type.Missing, Type.Missing);               
            }
            catch (Exception e)
            {
                // Any exception, such as Excel failing to start through COM, becomes an error
                // carrying the full exception text.
                return StatusResult.ErrorFormat("Error populating template sheet.  {0}", e.ToString());
            }
            finally
            {
                //close
                if (excelApp != null)
                {
                    // Quit comes before the COM release so the Excel process can exit; the
                    // workbook reference is released afterwards.
                    excelApp.Quit();
                    if (Marshal.IsComObject(excelApp)) Marshal.ReleaseComObject(excelApp);
                }

                //release
                if (excelWorkbook != null)
                {
                    if (Marshal.IsComObject(excelWorkbook)) Marshal.ReleaseComObject(excelWorkbook);
                }

                // Disposed last, after SaveAs has finished with it.
                if (fileStream != null)
                    fileStream.Dispose();

            }
            return StatusResult.Success;
        }

        #endregion
        #region Generic Excel Sheet Population

        /// <summary>
        /// Builds one generic sheet per test case run with rail statistics. Column 0 holds the rail
        /// name, followed by average, minimum, maximum and standard deviation, each for current,
        /// voltage, power and DMM, which gives 1 + 4 × 4 = 17 columns. Row 0 is the header and each
        /// rail takes one row. '_VirtualMetrics' entries are skipped.
        /// </summary>
        private static StatusResult GetPowerRailsSpreadsheets(Dictionary<string, TestCaseData> testCaseDatas, out Dictionary<string, SpreadSheet> spreadsheets, bool needTestIDOnly = false)
            {
            spreadsheets = new Dictionary<string, SpreadSheet>();

            int columns = 17;

            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];

                if (testCaseData.RunToPowerRailItemsMap != null)
                {
                    foreach (string run in testCaseData.RunToPowerRailItemsMap.Keys)
                    {
                        if (run.Contains("VirtualMetrics"))   //special processing by virtual metrics, this should have already been integrated into the main file in the same directory so just skip
                            continue;

                        Dictionary<string, DbBdPowerRailItem> powerRailValues = testCaseData.RunToPowerRailItemsMap[run];

                        if (powerRailValues != null)
                        {
                            // Rows are sized from the rail count: one row per rail plus the header
                            // row. Cell (0, 0) gets no header.
                            SpreadSheet spreadsheet = new SpreadSheet((powerRailValues.Count + 1), columns);

                            //populate the column headers
                            spreadsheet.Cells[0, 1] = new SpreadsheetCell("Avg I");
                            spreadsheet.Cells[0, 2] = new SpreadsheetCell("Avg V");
                            spreadsheet.Cells[0, 3] = new SpreadsheetCell("Avg P");
                            spreadsheet.Cells[0, 4] = new SpreadsheetCell("Avg DMM");

                            spreadsheet.Cells[0, 5] = new SpreadsheetCell("Min I");
                            spreadsheet.Cells[0, 6] = new SpreadsheetCell("Min V");
                            spreadsheet.Cells[0, 7] = new SpreadsheetCell("Min P");
                            spreadsheet.Cells[0, 8] = new SpreadsheetCell("Min DMM");

                            spreadsheet.Cells[0, 9] = new SpreadsheetCell("Max I");
                            spreadsheet.Cells[0, 10] = new SpreadsheetCell("Max V");
                            spreadsheet.Cells[0, 11] = new SpreadsheetCell("Max P");
                            spreadsheet.Cells[0, 12] = new SpreadsheetCell("Max DMM");

                            spreadsheet.Cells[0, 13] = new SpreadsheetCell("Std Dev I");
                            spreadsheet.Cells[0, 14] = new SpreadsheetCell("Std Dev V");
                            spreadsheet.Cells[0, 15] = new SpreadsheetCell("Std Dev P");
                            spreadsheet.Cells[0, 16] = new SpreadsheetCell("Std Dev DMM");

                            //now populate rows
                            int row = 1;

                            // Values are rounded to 4 decimal places, so 12.345678 becomes
                            // 12.3457. A NaN statistic leaves a null cell rather than the text
                            // 'NaN'.
                            int rounding = 4;

                            foreach (string id in powerRailValues.Keys)
                            {
                                DbBdPowerRailItem item = powerRailValues[id];

                                spreadsheet.Cells[row, 0] = new SpreadsheetCell(item.Name);

                                spreadsheet.Cells[row, 1] = new SpreadsheetCell(item.AvgI.Equals(double.NaN) ? null : Math.Round(item.AvgI, rounding).ToString());
                                spreadsheet.Cells[row, 2] = new SpreadsheetCell(item.AvgV.Equals(double.NaN) ? null : Math.Round(item.AvgV, rounding).ToString());
                                spreadsheet.Cells[row, 3] = new SpreadsheetCell(item.AvgP.Equals(double.NaN) ? null : Math.Round(item.AvgP, rounding).ToString());
                                spreadsheet.Cells[row, 4] = new SpreadsheetCell(item.AvgDmm.Equals(double.NaN) ? null : Math.Round(item.AvgDmm, rounding).ToString());

                                spreadsheet.Cells[row, 5] = new SpreadsheetCell(item.MinI.Equals(double.NaN) ? null : Math.Round(item.MinI, rounding).ToString());
                                spreadsheet.Cells[row, 6] = new SpreadsheetCell(item.MinV.Equals(double.NaN) ? null : Math.Round(item.MinV, rounding).ToString());
                                spreadsheet.Cells[row, 7] = new SpreadsheetCell(item.MinP.Equals(double.NaN) ? null : Math.Round(item.MinP, rounding).ToString());
                                spreadsheet.Cells[row, 8] = new SpreadsheetCell(item.MinDmm.Equals(double.NaN) ? null : Math.Round(item.MinDmm, rounding).ToString());

                                spreadsheet.Cells[row, 9] = new SpreadsheetCell(item.MaxI.Equals(double.NaN) ? null : Math.Round(item.MaxI, rounding).ToString());
                                spreadsheet.Cells[row, 10] = new SpreadsheetCell(item.MaxV.Equals(double.NaN) ? null : Math.Round(item.MaxV, rounding).ToString());
                                spreadsheet.Cells[row, 11] = new SpreadsheetCell(item.MaxP.Equals(double.NaN) ? null : Math.Round(item.MaxP, rounding).ToString());
                                spreadsheet.Cells[row, 12] = new SpreadsheetCell(item.MaxDmm.Equals(double.NaN) ? null : Math.Round(item.MaxDmm, rounding).ToString());

                                spreadsheet.Cells[row, 13] = new SpreadsheetCell(item.StdDevI.Equals(double.NaN) ? null : Math.Round(item.StdDevI, rounding).ToString());
                                spreadsheet.Cells[row, 14] = new SpreadsheetCell(item.StdDevV.Equals(double.NaN) ? null : Math.Round(item.StdDevV, rounding).ToString());
                                spreadsheet.Cells[row, 15] = new SpreadsheetCell(item.StdDevP.Equals(double.NaN) ? null : Math.Round(item.StdDevP, rounding).ToString());
                                spreadsheet.Cells[row, 16] = new SpreadsheetCell(item.StdDevDmm.Equals(double.NaN) ? null : Math.Round(item.StdDevDmm, rounding).ToString());

                                row++;
                            }
                            // In manual mode the sheet key is the bare test case ID, so a later
                            // run of the same test case replaces an earlier one. Otherwise the key
                            // is '<test case ID> - <run>', such as 'lcd04a - Run1'.
                            if (needTestIDOnly)
                            {
                                spreadsheets[testCaseId] = spreadsheet;
                            }
                            else
                            {
                                spreadsheets[testCaseId + " - " + run] = spreadsheet;
                            }
                        }

                    }
                }
            }
            return StatusResult.Success;
        }
        /// <summary>
        /// Pivots PLL states into a grid. There is one row per distinct PLL name, in the order
        /// first met across test cases, and one column per test case, in dictionary order. Row 0
        /// and column 0 hold the labels.
        /// </summary>
        private static StatusResult GetPllSpreadsheet(Dictionary<string, TestCaseData> testCaseDatas, out SpreadSheet spreadsheet)
        {
            Dictionary<string, int> pllNamesToRow = new Dictionary<string, int>();
            // Row 0 is the header, so numbering starts at 1.
            int rowCounter = 1;

            //determine the rows by getting all the pll names
            foreach (TestCaseData testCaseData in testCaseDatas.Values)
            {
                if (testCaseData.PllDumpItems != null)
                {
                    foreach (string pllName in testCaseData.PllDumpItems.Keys)
                    {
                        if (!pllNamesToRow.ContainsKey(pllName))
                            pllNamesToRow[pllName] = rowCounter++;
                    }
                }
            }

            //determine the columns by getting all the test cases
            spreadsheet = new SpreadSheet(pllNamesToRow.Count + 1, testCaseDatas.Count + 1);

            foreach (string pllName in pllNamesToRow.Keys)
            {
                spreadsheet.Cells[pllNamesToRow[pllName], 0].Value = pllName;
            }

            int columnCounter = 1;

            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];

                // The header uses TestCaseData.TestCaseId, which every collector also uses as the
                // dictionary key.
                spreadsheet.Cells[0, columnCounter].Value = testCaseData.TestCaseId;

                if (testCaseData.PllDumpItems != null)
                {
                    foreach (PllDumpItem pllItem in testCaseData.PllDumpItems.Values)
                    {
                        // Rows are found through pllItem.Name, so each item's Name is taken to
                        // equal the key it is stored under in PllDumpItems; otherwise this lookup
                        // throws.
                        spreadsheet.Cells[pllNamesToRow[pllItem.Name], columnCounter].Value = (pllItem.isStateOn ? "ON" : "OFF");
                    }
                }

                columnCounter++;
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Same pivot as the PLL sheet, over GDHS power states.
        /// </summary>
        private static StatusResult GetGdhsSpreadsheet(Dictionary<string, TestCaseData> testCaseDatas, out SpreadSheet spreadsheet)
        {
            Dictionary<string, int> gdhsNamesToRow = new Dictionary<string, int>();
            int rowCounter = 1;

            //determine the rows by getting all the gdhs names
            foreach (TestCaseData testCaseData in testCaseDatas.Values)
            {
                if (testCaseData.GdhsDumpItems != null)
                {
                    foreach (string gdhsName in testCaseData.GdhsDumpItems.Keys)
                    {
                        if (!gdhsNamesToRow.ContainsKey(gdhsName))
                            gdhsNamesToRow[gdhsName] = rowCounter++;
                    }
                }
            }

            //determine the columns by getting all the test cases
            spreadsheet = new SpreadSheet(gdhsNamesToRow.Count + 1, testCaseDatas.Count + 1);

            foreach (string gdhsName in gdhsNamesToRow.Keys)
            {
                spreadsheet.Cells[gdhsNamesToRow[gdhsName], 0].Value = gdhsName;
            }

            int columnCounter = 1;

            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];

                spreadsheet.Cells[0, columnCounter].Value = testCaseData.TestCaseId;

                if (testCaseData.GdhsDumpItems != null)
                {
                    foreach (GdhsDumpItem gdhsItem in testCaseData.GdhsDumpItems.Values)
                    {
                        spreadsheet.Cells[gdhsNamesToRow[gdhsItem.Name], columnCounter].Value = gdhsItem.IsGdscStatePowerOn ? "ON" : "OFF";
                    }
                }

                columnCounter++;
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Same pivot as the PLL sheet, over clock frequencies written as text.
        /// </summary>
        private static StatusResult GetClocksSpreadsheet(Dictionary<string, TestCaseData> testCaseDatas, out SpreadSheet spreadsheet)
        {
            Dictionary<string, int> clocksNamesToRow = new Dictionary<string, int>();
            int rowCounter = 1;

            //determine the rows by getting all the clock names
            foreach (TestCaseData testCaseData in testCaseDatas.Values)
            {
                if (testCaseData.ClockDumpItems != null)
                {
                    foreach (string clockName in testCaseData.ClockDumpItems.Keys)
                    {
                        if (!clocksNamesToRow.ContainsKey(clockName))
                            clocksNamesToRow[clockName] = rowCounter++;
                    }
                }
            }

            //determine the columns by getting all the test cases
            spreadsheet = new SpreadSheet(clocksNamesToRow.Count + 1, testCaseDatas.Count + 1);

            foreach (string clockName in clocksNamesToRow.Keys)
            {
                spreadsheet.Cells[clocksNamesToRow[clockName], 0].Value = clockName;
            }

            int columnCounter = 1;

            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];

                spreadsheet.Cells[0, columnCounter].Value = testCaseData.TestCaseId;

                if (testCaseData.ClockDumpItems != null)
                {
                    foreach (ClockDumpItem clockItem in testCaseData.ClockDumpItems.Values)
                    {
                        spreadsheet.Cells[clocksNamesToRow[clockItem.Name], columnCounter].Value = clockItem.Frequency.ToString();
                    }
                }

                columnCounter++;
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Builds the 'Summary' sheet, with one row per run key across all test cases holding
        /// average current and voltage per rail. Columns come only from the rails of the first run
        /// that has data: 'TestCase', then a '&lt;name&gt;(mA)' and '&lt;name&gt;(V)' pair per
        /// rail. Any exception becomes an error result with a null sheet.
        /// </summary>
        private static StatusResult GetSummarySpreadsheet(Dictionary<string, TestCaseData> testCaseDatas, out SpreadSheet spreadsheet)
        {
            Dictionary<string, int> allPowerRailNamesToColumn = new Dictionary<string, int>();

            int columnCounter = 0;
            allPowerRailNamesToColumn["TestCase"] = columnCounter++;
            // found stops both loops after the first non-null run, so later runs add no columns.
            bool found = false;
            try
            {
                foreach (TestCaseData testCaseData in testCaseDatas.Values)
                {
                    if (testCaseData.RunToPowerRailItemsMap != null)
                    {
                        foreach (string run in testCaseData.RunToPowerRailItemsMap.Keys)
                        {
                            Dictionary<string, DbBdPowerRailItem> powerRailValues = testCaseData.RunToPowerRailItemsMap[run];

                            if (powerRailValues != null)
                            {
                                //first just identify all the various power rail names
                                foreach (string id in powerRailValues.Keys)
                                {
                                    DbBdPowerRailItem item = powerRailValues[id];

                                    // Two columns per rail. For rails named VBAT and VDD the
                                    // header reads TestCase, VBAT(mA), VBAT(V), VDD(mA), VDD(V),
                                    // using columns 0 to 4.
                                    allPowerRailNamesToColumn[item.Name + "(mA)"] = columnCounter++;
                                    allPowerRailNamesToColumn[item.Name + "(V)"] = columnCounter++;
                                }
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }
                //populate the column headers
                spreadsheet = new SpreadSheet(testCaseDatas.Values.Sum(t => t.RunToPowerRailItemsMap == null ? 0 : t.RunToPowerRailItemsMap.Count) + 1, allPowerRailNamesToColumn.Count);

                // The row count totals every run key of every test case, '_VirtualMetrics' entries
                // included, plus the header. The comma-joined names are only logged.
                string powerRailNames = "";
                foreach (string powerRailName in allPowerRailNamesToColumn.Keys)
                {
                    spreadsheet.Cells[0, allPowerRailNamesToColumn[powerRailName]].Value = powerRailName;
                    if (powerRailNames == "")
                    {
                        powerRailNames = powerRailName;
                    }
                    else
                    {
                        powerRailNames = powerRailNames + "," + powerRailName;
                    }
                }
                Log.WriteLine("Power rail names: " + powerRailNames);
                // Row 0 is the header. Each run key below fills the next row, even when its rail
                // map is null.
                int rowCounter = 1;
                int rounding = 4;
                //now populate the averages
                foreach (TestCaseData testCaseData in testCaseDatas.Values)
                {
                    if (testCaseData.RunToPowerRailItemsMap != null)
                    {
                        foreach (string run in testCaseData.RunToPowerRailItemsMap.Keys)
                        {
                            // Column 0 holds the raw run key, such as 'Run1' or
                            // 'Run2_Phase_id_Sleep', not the test case ID.
                            spreadsheet.Cells[rowCounter, 0].Value = run;
                            Log.WriteLine("Creating the summary data for test case " + run);
                            Dictionary<string, DbBdPowerRailItem> powerRailValues = testCaseData.RunToPowerRailItemsMap[run];
                            if (powerRailValues != null)
                            {
                                foreach (string id in powerRailValues.Keys)
                                {
                                    bool find = false;

                                    DbBdPowerRailItem item = powerRailValues[id];

                                    // A linear scan checks whether this rail has a column from the
                                    // first run.
                                    foreach (string powerRailName in allPowerRailNamesToColumn.Keys)
                                    {
                                        if (item.Name + "(mA)" == powerRailName)
                                        {
                                            find = true;
                                            break;
                                        }
                                    }
                                    if (find == true)
                                    {
                                        spreadsheet.Cells[rowCounter, allPowerRailNamesToColumn[item.Name + "(mA)"]] = new SpreadsheetCell(item.AvgI.Equals(double.NaN) ? null : Math.Round(item.AvgI, rounding).ToString());
                                        spreadsheet.Cells[rowCounter, allPowerRailNamesToColumn[item.Name + "(V)"]] = new SpreadsheetCell(item.AvgV.Equals(double.NaN) ? null : Math.Round(item.AvgV, rounding).ToString());
                                    }
                                    else
                                    {
                                        // The first rail without a column ends this run's row.
                                        // Rails after it are not written, even when they have
                                        // columns.
                                        Log.Warning.WriteLine("Test case: " + run + " has incorrect rail name: " + item.Name);
                                        break;
                                    }
                                    
                                }
                            }
                            rowCounter++;
                        }
                    }
                }

                return StatusResult.Success;

            }
            catch(Exception e)
            {
                spreadsheet = null;
                return StatusResult.ErrorFormat("Error in generating summary sheet.  {0}", e.ToString());
            }
        }
        /// <summary>
        /// Collects the sheets for dumps.xlsx, keyed by sheet name: Summary first, then Clocks,
        /// GDHS, PLL and one sheet per run. The first builder that fails ends the method, and no
        /// workbook is written.
        /// </summary>
        private static StatusResult GetSpreadsheets(Dictionary<string, TestCaseData> testCaseDatas, out Dictionary<string, SpreadSheet> spreadsheets, bool needTestIDOnly = false)
        {
            //stuff for generic sheets
            spreadsheets = new Dictionary<string, SpreadSheet>();
            StatusResult result;

            SpreadSheet summarySpreadsheet;
            result = GetSummarySpreadsheet(testCaseDatas, out summarySpreadsheet);
            if (result.HasError)
                return result;

            spreadsheets["Summary"] = summarySpreadsheet;
            // for qute test ids, only used power rails for staging infomation
            if (!needTestIDOnly)
            {
                SpreadSheet clocksSpreadsheet;
                result = GetClocksSpreadsheet(testCaseDatas, out clocksSpreadsheet);
                if (result.HasError)
                    return result;

                spreadsheets["Clocks"] = clocksSpreadsheet;

                SpreadSheet gdhsSpreadsheet;
                result = GetGdhsSpreadsheet(testCaseDatas, out gdhsSpreadsheet);
                if (result.HasError)
                    return result;

                spreadsheets["GDHS"] = gdhsSpreadsheet;

                SpreadSheet pllSpreadsheet;
                result = GetPllSpreadsheet(testCaseDatas, out pllSpreadsheet);
                if (result.HasError)
                    return result;

                spreadsheets["PLL"] = pllSpreadsheet;

                Dictionary<string, SpreadSheet> powerRailSpreadsheets;
                // needTestIDOnly is false inside this block, so run sheets are keyed '<test case
                // ID> - <run>'.
                result = GetPowerRailsSpreadsheets(testCaseDatas, out powerRailSpreadsheets, needTestIDOnly);
                if (result.HasError)
                    return result;

                // Run sheets are copied in after the fixed sheets, and a key equal to an earlier
                // one would replace it.
                foreach (string key in powerRailSpreadsheets.Keys)
                {
                    spreadsheets[key] = powerRailSpreadsheets[key];
                }
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// Writes the collected sheets to 'dumps.xlsx' in the test suite directory through
        /// ExcelWorkbookWriter. A failure while building sheets returns before any file is written.
        /// </summary>
        private static StatusResult WriteGenericExcelSheet(string testSuiteDirectory, Dictionary<string, TestCaseData> testCaseDatas, bool needTestIDOnly = false)
        {
            Log.Header("Writing Generic Excel File");

            Dictionary<string, SpreadSheet> spreadsheets;
            StatusResult result = GetSpreadsheets(testCaseDatas, out spreadsheets, needTestIDOnly);
            if (result.HasError)
                return result;

            ExcelWorkbookWriter workbookWriter = new ExcelWorkbookWriter();
            string excelFilePath = Path.Combine(testSuiteDirectory, "dumps.xlsx");

            return workbookWriter.WriteWorkBook(excelFilePath, spreadsheets);
        }
        #endregion
        #region QUTE Population

        /// <summary>
        /// Numbers the 'TestData_N' IDs in manual mode. It is static and the code here only
        /// increments it, so IDs keep counting up if a scan runs again in the same process.
        /// </summary>
        public static int caseNumbers = 0;
        /// <summary>
        /// Finds the 'QUTE Dashboard' tab, compared lower-cased without trimming, and fills the
        /// station block near the top. It then appends one metrics row per run below the template's
        /// existing content. firstDataRow is shared by the two steps, so the metrics header search
        /// starts where the station scan stopped.
        /// </summary>
        private static StatusResult PopulateQuteDashboardTemplate(SLDocument doc, Dictionary<string, TestCaseData> testCaseDatas, JsonMetricData testSuiteDatas)
        {
            List<string> sheetNames = doc.GetSheetNames();
            bool sheetFound = false;

            //just assume the expected sheet exists in the template
            foreach (string sheetName in sheetNames)
            {
                if (sheetName.ToLower().Equals("qute dashboard"))
                {
                    doc.SelectWorksheet(sheetName);
                    sheetFound = true;
                    break;
                }
            }

            if (!sheetFound)
                return StatusResult.Error("'QUTE Dashboard' template not available");


            //ok, lets parse the qute dashboard sheet
            ExcelSpreadsheetParser parser = new ExcelSpreadsheetParser();
            SpreadSheet spreadsheet;
            StatusResult result = parser.ParseSpreadsheet(doc, false, out spreadsheet);

            if (result.HasError)
                return StatusResult.ErrorFormat("Error parsing 'QUTE Dashboard' sheet from template.  '{0}'", result.ToString());

            //ok, now time to populate the various header fields
            int firstDataRow = 0;
            result = PopulateQuteDashboardStationInformation(doc, spreadsheet, ref firstDataRow, testSuiteDatas);
            if (result.HasError)
                return result;

            result = PopulateQuteDashboardMetricInformation(doc, spreadsheet, testCaseDatas, ref firstDataRow, testSuiteDatas);
            if (result.HasError)
                return result;
            return StatusResult.Success;

        }
        /// <summary>
        /// Finds the metrics header row at or below row, then writes one row per run after the last
        /// row of the parsed grid. Seven headers are required to accept a header row; the others,
        /// such as the TX, throughput, band, resolution and notes columns, may be absent and then
        /// stay -1. Each row gets the ID and iteration, rail '0' current as measured mA, the total
        /// adjustment from virtual rails, values from metrics.json, and the state with awake or
        /// sleep current.
        /// </summary>
        private static StatusResult PopulateQuteDashboardMetricInformation(SLDocument doc, SpreadSheet spreadsheet, Dictionary<string, TestCaseData> testCaseDatas, ref int row, JsonMetricData testSuiteDatas)
        {
            int headerRow = -1;
            int sc_id = -1;
            int sc_iteration = -1;
            int sc_state = -1;
            int sc_measured = -1;
            int sc_sleep = -1;
            int sc_adjustment = -1;
            int sc_exception = -1;
            int sc_reason = -1;
            int sc_awake_ms = -1;
            int sc_awake_ma = -1;
            int sc_tx_lower = -1;
            int sc_tx_upper = -1;
            int sc_tx_step = -1;
            int sc_tx_battery = -1;
            int sc_frame = -1;
            int sc_throughput_dl = -1;
            int sc_throughput_ul = -1;
            int sc_band = -1;
            int sc_resolution = -1;
            int sc_note = -1;

            //ok, first lets locate the header row by searching for the 'ID' column header
            for (; row < spreadsheet.Cells.GetLength(0); row++)
            {
                // All column indexes are reset for each row, so the required headers must share
                // one row.
                sc_id = -1;
                sc_iteration = -1;
                sc_state = -1;
                sc_measured = -1;
                sc_sleep = -1;
                sc_adjustment = -1;
                sc_exception = -1;
                sc_reason = -1;
                sc_awake_ms = -1;
                sc_awake_ma = -1;
                sc_tx_lower = -1;
                sc_tx_upper = -1;
                sc_tx_step = -1;
                sc_tx_battery = -1;
                sc_frame = -1;
                sc_throughput_dl = -1;
                sc_throughput_ul = -1;
                sc_band = -1;
                sc_resolution = -1;
                sc_note = -1;
                for (int column = 0; column < spreadsheet.Cells.GetLength(1); column++)
                {
                    // Cell values are lower-cased without a null check, as in the other header
                    // scans.
                    if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "id")
                        sc_id = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "iteration")
                        sc_iteration = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "state")
                        sc_state = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "measured ma")
                        sc_measured = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "sleep ma")
                        sc_sleep = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "adjustment ma")
                        sc_adjustment = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "exception ma")
                        sc_exception = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "exception reason")
                        sc_reason = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "awake ms")
                        sc_awake_ms = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "awake ma")
                        sc_awake_ma = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "tx level lower bound dbm")
                        sc_tx_lower = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "tx level upper bound dbm")
                        sc_tx_upper = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "tx level step size db")
                        sc_tx_step = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "tx level battery current ma")
                        sc_tx_battery = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "frame rate")
                        sc_frame = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "throughput dl mbps")
                        sc_throughput_dl = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "throughput ul mbps")
                        sc_throughput_ul = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "rf band/s")
                        sc_band = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "camera/s resolution mp")
                        sc_resolution = column;
                    else if (spreadsheet.Cells[row, column].Value.ToLower().Trim() == "notes")
                        sc_note = column;
                }

                // The required set is ID, iteration, state, measured, sleep, awake mA and
                // adjustment.
                if ((sc_id >= 0) && (sc_iteration >= 0) && (sc_state >= 0) && (sc_measured >= 0) && (sc_sleep >= 0) && (sc_awake_ma >= 0) && (sc_adjustment >= 0))
                {
                    headerRow = row;
                    break;
                }
            }

            if (headerRow < 0)
            {
                return StatusResult.Error("Error populating QUTE Dashboard Template.  Unable to find Header Row");
            }
            // New rows are appended past the parsed grid. If the grid has 12 rows (0 to 11), row
            // becomes 12 and the first run goes to Excel row 13.
            row = spreadsheet.Cells.GetLength(0);

            Log.WriteLine("Populating QUTE Dashboard Template");
            // populating station metrics
            foreach (string testCaseId in testCaseDatas.Keys)
            {
                TestCaseData testCaseData = testCaseDatas[testCaseId];
                if ((testCaseData.RunToPowerRailItemsMap == null) || (testCaseData.RunToPowerRailItemsMap.Keys.Count == 0)) //nothing to populate
                    continue;
                //foreach config analysis widget iteration
                foreach (string run in testCaseData.RunToPowerRailItemsMap.Keys)
                {
                    if (run.Contains("VirtualMetrics"))   //special processing by virtual metrics, this should have already been integrated into the main file in the same directory so just skip
                        continue;

                    // The dashboard's ID column gets the bare test case ID; the iteration and
                    // state columns describe the run.
                    string testCaseName = testCaseId;
                    string taskIteration = null, state = null;
                    string[] runSplits;

                    //deal with the multiple powerrail conditions when user provides an unified usecase file
                    if (run.Contains("_"))
                    {
                        // For 'Run2_Phase_id_Awake' the iteration is '2' and the state is 'Awake'.
                        // Without '_id_', as in 'Run1_Idle', state stays null and may come from
                        // metrics.json later.
                        runSplits = run.Split('_');
                        taskIteration = Regex.Match(runSplits[0], @"\d+$").Value; //get the TaskIteration int value
                        if (run.Contains("_id_"))
                        {
                            state = run.Substring(run.IndexOf("_id_") + 4);
                            
                        }
                    }
                    else
                    {
                        // A plain key such as 'Run3' gives iteration '3', and a key with no
                        // trailing digits gives an empty string.
                        taskIteration = Regex.Match(run, @"\d+$").Value; //get the TaskIteration int value
                    }
                        
                

                    //Find the power rail values can match up testcase|iteration
                    string virtualMetricKey = run + "_VirtualMetrics";
                    // Rail ID '0' is read as the overall current for the measured, awake and sleep
                    // values. A run with no rail '0' makes the indexer throw KeyNotFoundException.
                    Dictionary<string, DbBdPowerRailItem> powerRailValues = testCaseData.RunToPowerRailItemsMap[run];

                    Dictionary<string, DbBdPowerRailItem> virtualPowerRailValues = null;
                    if (testCaseData.RunToPowerRailItemsMap.ContainsKey(virtualMetricKey))
                        virtualPowerRailValues = testCaseData.RunToPowerRailItemsMap[virtualMetricKey];

                    // ID and iteration are written before any value, so every run gets a row even
                    // when nothing else is known. The measured current that follows is rounded to
                    // 2 decimals, so 123.456 becomes 123.46.
                    doc.SetCellValue((row + 1), (sc_id + 1), testCaseName);
                    doc.SetCellValue((row + 1), (sc_iteration + 1), taskIteration);
                    
                    // starting populate

                    
                    if (!powerRailValues["0"].AvgI.Equals(double.NaN))
                        doc.SetCellValue((row + 1), (sc_measured + 1), Math.Round(powerRailValues["0"].AvgI, 2));

                    if (virtualPowerRailValues != null)
                    {
                        // The adjustment is the first virtual entry whose key starts with
                        // 'total_adj' in any case, rounded to 2 decimals. FirstOrDefault returns a
                        // default pair when nothing matches, and the comparison below detects
                        // that.
                        var overall_adjustment_info = virtualPowerRailValues.Where(item => item.Key.ToLower().StartsWith("total_adj")).FirstOrDefault();
                        if (!overall_adjustment_info.Equals(default(KeyValuePair<string, DbBdPowerRailItem>)) && (overall_adjustment_info.Value.AvgI != double.NaN))
                            doc.SetCellValue((row + 1), (sc_adjustment + 1), Math.Round(overall_adjustment_info.Value.AvgI, 2));
                    }
                    

                    // Without metrics.json data the row ends after ID, iteration, measured and
                    // adjustment, and the next run moves to the next row.
                    if (testSuiteDatas == null || testSuiteDatas.TestCases == null)
                    {
                        row = row + 1;
                        continue;
                    }

                    // A metrics test case matches on an exact, case-sensitive Name and on the
                    // string form of Iteration, so Iteration 2 matches taskIteration '2'. Only the
                    // first match is used.
                    var metric_item = testSuiteDatas.TestCases.Where(t => t.Name.Equals(testCaseId)&& t.Iteration.ToString().Equals(taskIteration)).FirstOrDefault();

                    if ( metric_item != null && metric_item.Metrics != null )
                    {
                        foreach ( var kvp in metric_item.Metrics )
                        {
                            // Metric names are compared lower-cased, and unknown names are
                            // ignored. The (double) casts expect those metric values to hold a
                            // double; the other values are written as text.
                            switch (kvp.Key.ToLower())
                            {
                                case "tx level lower bound dbm":
                                    doc.SetCellValue((row + 1), (sc_tx_lower + 1), kvp.Value.ToString());
                                    break;
                                case "tx level upper bound dbm":
                                    doc.SetCellValue((row + 1), (sc_tx_upper + 1), kvp.Value.ToString());
                                    break;
                                case "tx level step size db":
                                    doc.SetCellValue((row + 1), (sc_tx_step + 1), kvp.Value.ToString());
                                    break;
                                case "frame rate":
                                    doc.SetCellValue((row + 1), (sc_frame + 1), Math.Round((double)kvp.Value, 1));
                                    break;
                                case "throughput dl mbps":
                                    doc.SetCellValue((row + 1), (sc_throughput_dl + 1), (double)kvp.Value);
                                    break;
                                case "throughput ul mbps":
                                    doc.SetCellValue((row + 1), (sc_throughput_ul + 1), (double)kvp.Value);
                                    break;
                                case "rf band/s":
                                    doc.SetCellValue((row + 1), (sc_band + 1), kvp.Value.ToString());
                                    break;
                                case "camera/s resolution mp":
                                    doc.SetCellValue((row + 1), (sc_resolution + 1), (double)kvp.Value);
                                    break;
                                case "notes":
                                    doc.SetCellValue((row + 1), (sc_note + 1), kvp.Value.ToString());
                                    break;
                            }
                        }
                        // A state from the '_id_' part of the run key takes priority over the
                        // State in metrics.json.
                        if (state == null && metric_item.State != null) state = metric_item.State;
                    }

                    //track awake and type
                    if (state != null)
                    {
                        // A state of 'awake' or 'sleep', in any case, also copies rail '0' average
                        // current, unrounded, into the awake mA or sleep mA column.
                        doc.SetCellValue((row + 1), (sc_state + 1), state);
                        if (state.ToLower().Equals("awake"))
                            doc.SetCellValue((row + 1), (sc_awake_ma + 1), powerRailValues["0"].AvgI);
                        if (state.ToLower().Equals("sleep"))
                            doc.SetCellValue((row + 1), (sc_sleep + 1), powerRailValues["0"].AvgI);
                    }
                    // Each run takes exactly one row, whether or not anything beyond ID and
                    // iteration was written.
                    row = row + 1;
                }
            }
            return StatusResult.Success;
        }
        /// <summary>
        /// Finds the sixteen station labels in column A, starting at row, and writes the
        /// metrics.json values next to them in column B. row is left on the row where the last
        /// missing label was found, and the caller searches for the metrics header from there.
        /// </summary>
        private static StatusResult PopulateQuteDashboardStationInformation(SLDocument doc, SpreadSheet spreadsheet, ref int row, JsonMetricData testSuiteDatas)
        {
            // column only counts passes of the outer loop; labels are always read from column 0.
            int column = 0;

            //lets populate the station metrics
            int scPlatformClassRow = -1;
            int scSerialNumberRow = -1;
            int scEcidRow = -1;
            int scPlannedConfigRow = -1;
            int scEngineeringExperimentRow = -1;
            int scBrandRow = -1;
            int scModelRow = -1;
            int scSoftwareIdRow = -1;
            int scSoftwareProductRow = -1;
            int scSessionNoteRow = -1;
            int scVoltageRow = -1;
            int scAmbientTempRow = -1;
            int scSamplingRateRow = -1;
            int scAuthorRow = -1;
            int scEvalDateRow = -1;
            int scPowerUnitsRow = -1;

            // When every label is found in the first pass, column becomes 1 and values go to
            // 1-based column 2, which is column B. If a label is missing, the inner loop runs to
            // the end of the grid and later passes do nothing because row stays there. The metrics
            // header search that follows then has no rows left.
            while (column < spreadsheet.Cells.GetLength(1))  //each column (test case)
            {
                while (row < spreadsheet.Cells.GetLength(0))  //each row
                {
                    // Labels are matched lower-cased and trimmed, including the asterisks in
                    // 'serial#*' and 'software id*'. A null cell in column A would throw here.
                    if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "platform class")
                        scPlatformClassRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "serial#*")
                        scSerialNumberRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "ecid")
                        scEcidRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "planned config")
                        scPlannedConfigRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "engineering experiment")
                        scEngineeringExperimentRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "brand")
                        scBrandRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "model")
                        scModelRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "software id*")
                        scSoftwareIdRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "software product")
                        scSoftwareProductRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "session note")
                        scSessionNoteRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "voltage")
                        scVoltageRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "ambient temp")
                        scAmbientTempRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "tester sampling rate" )
                        scSamplingRateRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "author" )
                        scAuthorRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "date" )
                        scEvalDateRow = row;
                    else if (spreadsheet.Cells[row, 0].Value.ToLower().Trim() == "power units" )
                        scPowerUnitsRow = row;

                    // Stops on the row that completes the set, without moving row past it.
                    if ((scPlatformClassRow >= 0) && (scSerialNumberRow >= 0) && (scEcidRow >= 0) && (scPlannedConfigRow >= 0) &&
                        (scEngineeringExperimentRow >= 0) && (scBrandRow >= 0) && (scModelRow >= 0) && (scSoftwareIdRow >= 0) &&
                        (scSoftwareProductRow >= 0) && (scSessionNoteRow >= 0) && (scVoltageRow >= 0) && (scAmbientTempRow >= 0)&&
                        (scSamplingRateRow >= 0) && (scAuthorRow >= 0) && (scEvalDateRow >= 0) && (scPowerUnitsRow >= 0))
                        break;

                    row++;
                }

                column++;

                if ((scPlatformClassRow >= 0) && (scSerialNumberRow >= 0) && (scEcidRow >= 0) && (scPlannedConfigRow >= 0) &&
                    (scEngineeringExperimentRow >= 0) && (scBrandRow >= 0) && (scModelRow >= 0) && (scSoftwareIdRow >= 0) &&
                        (scSoftwareProductRow >= 0) && (scSessionNoteRow >= 0) && (scVoltageRow >= 0) && (scAmbientTempRow >= 0) &&
                        (scSamplingRateRow >= 0) && (scAuthorRow >= 0) && (scEvalDateRow >= 0) && (scPowerUnitsRow >= 0))
                    break;
            }

            //ok, lets add the data
            if (testSuiteDatas == null)
                return StatusResult.Success;
            // Without metrics.json no station values are written, but the caller still appends the
            // metrics rows. Each field is written only when present, so template text in the other
            // fields is kept.
            if (testSuiteDatas.PlatformClass != null)
                doc.SetCellValue((scPlatformClassRow + 1), (column + 1), testSuiteDatas.PlatformClass);
            if (testSuiteDatas.SerialNumber != null)
                doc.SetCellValue((scSerialNumberRow + 1), (column + 1), testSuiteDatas.SerialNumber);
            if (testSuiteDatas.ECID != null)
                doc.SetCellValue((scEcidRow + 1), (column + 1), testSuiteDatas.ECID);
            if (testSuiteDatas.PlannedConfig != null)
                doc.SetCellValue((scPlannedConfigRow + 1), (column + 1), testSuiteDatas.PlannedConfig);
            // Numeric and boolean fields are cast after the null check, so Excel stores them as
            // numbers and booleans rather than text.
            if (testSuiteDatas.EngineeringExperiment != null)
                doc.SetCellValue((scEngineeringExperimentRow + 1), (column + 1), (bool)testSuiteDatas.EngineeringExperiment);
            if (testSuiteDatas.Brand != null)
                doc.SetCellValue((scBrandRow + 1), (column + 1), testSuiteDatas.Brand);
            if (testSuiteDatas.Model != null)
                doc.SetCellValue((scModelRow + 1), (column + 1), testSuiteDatas.Model);
            if (testSuiteDatas.SoftwareID != null)
                doc.SetCellValue((scSoftwareIdRow + 1), (column + 1), testSuiteDatas.SoftwareID);
            if (testSuiteDatas.SoftwareProduct != null)
                doc.SetCellValue((scSoftwareProductRow + 1), (column + 1), testSuiteDatas.SoftwareProduct);
            if (testSuiteDatas.SessionNote != null)
                doc.SetCellValue((scSessionNoteRow + 1), (column + 1), testSuiteDatas.SessionNote);
            if (testSuiteDatas.Voltage != null)
                doc.SetCellValue((scVoltageRow + 1), (column + 1), (double)testSuiteDatas.Voltage);
            if (testSuiteDatas.AmbientTemp != null)
                doc.SetCellValue((scAmbientTempRow + 1), (column + 1), (double)testSuiteDatas.AmbientTemp);
            if ( testSuiteDatas.TesterSamplingRate != null )
                doc.SetCellValue((scSamplingRateRow + 1), (column + 1), (double)testSuiteDatas.TesterSamplingRate);
            if ( testSuiteDatas.Author != null )
                doc.SetCellValue((scAuthorRow + 1), (column + 1), testSuiteDatas.Author);
            if ( testSuiteDatas.Date != null )
                doc.SetCellValue((scEvalDateRow + 1), (column + 1), testSuiteDatas.Date);
            if ( testSuiteDatas.PowerUnits != null )
                doc.SetCellValue((scPowerUnitsRow + 1), (column + 1), testSuiteDatas.PowerUnits);

            return StatusResult.Success;
        }
        #endregion

        #region Parsing Power Rails
        /// <summary>
        /// Handles parsing power rails when a use case file is provided
        /// </summary>
        /// <param name="excelUseCaseFilePath"></param>
        /// <param name="useCaseOutputDirectory"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="outputForCpdm"></param>
        /// <param name="rootUdasLogDirectoryPath"></param>
        /// <param name="qdssLogFilePath"></param>
        /// <param name="runToPowerRailItemsMap"></param>
        /// <returns></returns>
        public static StatusResult ParsePowerRailsWithUseCase(string excelUseCaseFilePath, string useCaseOutputDirectory, out string outputFilePath, out List<string> stateTreeOutputFilePaths, bool outputForCpdm, bool outputForQute, string rootUdasLogDirectoryPath, string qdssLogFilePath, string testCaseId, string testCaseRunName, bool intervalsBreakDown, Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap)
        {
            //run the Li2 use case app
            Dictionary<string, SpreadSheet> cpdmSpreadSheets;
            // Runs the log integrator over the UDAS logs and the optional QDSS log with the
            // *_li2.xlsx use case. It writes its own output files and returns the interval and
            // metric requests it resolved. Each resolved interval then becomes a rail map in
            // runToPowerRailItemsMap, and virtual rail metrics are added as a '_VirtualMetrics'
            // map. The caller's map is filled in place.
            LogIntegratorSpreadsheetData data;
            LogIntegratorExcelApp app = new LogIntegratorExcelApp();
            StatusResult result = app.RunEngineWithExcelAndOutputToExcel(rootUdasLogDirectoryPath, qdssLogFilePath, excelUseCaseFilePath, useCaseOutputDirectory, out outputFilePath, out stateTreeOutputFilePaths, outputForCpdm, intervalsBreakDown, out cpdmSpreadSheets, out data);
            
            //we need the "main" interval in order to hook it up to any analyses
            Interval analysisInterval;

            if (result.HasError)
                return result;

            // analysisInterval is not reset inside the loop. A request that sets no targetDir is
            // skipped before the interval is used.
            analysisInterval = null;
            
            if (data.IntervalRequests != null)
            {
                foreach (var request in data.IntervalRequests.Values)
                {
                    string targetDir = null;

                    // Unresolved requests are ignored. Resolved ones are handled as '_main'
                    // intervals first, then '_id_' intervals, then, only with intervals breakdown,
                    // any other interval.
                    if (request.IsResolved)
                    {
                        if ( request.ID.ToLower().Trim().EndsWith("_main") )
                        {
                            // Request times are moved onto the UDAS time base by subtracting the
                            // log source's unified offset, and -1 marks an open end that is left
                            // alone. An enter time of 5,000,000,000 ns with an offset of
                            // 1,000,000,000 ns gives a start of 4,000,000,000 ns.
                            analysisInterval = new Interval(request.EnterTimeNanoseconds, request.ExitTimeNanoseconds);
                            targetDir = rootUdasLogDirectoryPath;

                            // With intervals breakdown, the main interval's UDAS data is read from
                            // a 'UDAS_main' subfolder; otherwise it is read from the UDAS folder
                            // itself.
                            if (intervalsBreakDown)
                                targetDir = Path.Combine(targetDir, "UDAS_main");
                            if (!Directory.Exists(targetDir))
                            {
                                return StatusResult.Error("Udas directory for interval " + request.ID + " not found.", null);
                            }

                            if (analysisInterval.NanoSecondsStart != -1)
                                analysisInterval.NanoSecondsStart -= data.UdasLogSource.UnifiedTimeOffsetNanoseconds;

                            if (analysisInterval.NanoSecondsEnd != -1)
                                analysisInterval.NanoSecondsEnd -= data.UdasLogSource.UnifiedTimeOffsetNanoseconds;
                        }
                        else if( request.ID.ToLower().Trim().Contains("_id_") )
                        {
                            // '_id_' intervals use the same folder and time shift as the main
                            // interval and differ only in the run key they are stored under.
                            analysisInterval = new Interval(request.EnterTimeNanoseconds, request.ExitTimeNanoseconds);
                            targetDir = rootUdasLogDirectoryPath;

                            if (intervalsBreakDown)
                                targetDir = Path.Combine(targetDir, "UDAS_main");
                            if (!Directory.Exists(targetDir))
                            {
                                return StatusResult.Error("Udas directory for interval " + request.ID + " not found.", null);
                            }

                            if (analysisInterval.NanoSecondsStart != -1)
                                analysisInterval.NanoSecondsStart -= data.UdasLogSource.UnifiedTimeOffsetNanoseconds;

                            if (analysisInterval.NanoSecondsEnd != -1)
                                analysisInterval.NanoSecondsEnd -= data.UdasLogSource.UnifiedTimeOffsetNanoseconds;
                        }
                        else if (intervalsBreakDown)
                        {
                            // Other intervals under breakdown read a subfolder named after the
                            // request ID. They use the same Interval(true) as the no-use-case path
                            // instead of the request's times.
                            analysisInterval = new Interval(true);
                            targetDir = Path.Combine(rootUdasLogDirectoryPath, request.ID);
                            if (!Directory.Exists(targetDir))
                            {
                                return StatusResult.Error("Udas directory for interval " + request.ID + " not found.", null);
                            }
                        }
                    }
                    if (targetDir == null)
                        continue;
                    if (analysisInterval == null)
                    {
                        return StatusResult.ErrorFormat("Unable to parse an interval" + request.ID + " from the LI2 use case provided at '{0}'", excelUseCaseFilePath);
                    }

                    Dictionary<string, DbBdPowerRailItem> powerRailItems = null;
                    result = ParsePowerRailsWithinInterval(analysisInterval, targetDir, out powerRailItems);
                    if (result.HasError)
                    {
                        return result;
                    }

                    // A '_main' request is stored under the run name itself, such as 'Run2'. Any
                    // other request gets '<run>_<request ID>', such as 'Run2_Phase_id_Sleep'.
                    if (request.ID.ToLower().Contains("_main"))
                        runToPowerRailItemsMap[testCaseRunName] = powerRailItems;
                    else if (request.ID.ToLower().Contains("_id_"))
                        runToPowerRailItemsMap[testCaseRunName + "_" + request.ID] = powerRailItems;
                    else
                        runToPowerRailItemsMap[testCaseRunName + "_" + request.ID] = powerRailItems;

                }
            }

            #region Virtual rails
            //virtual rail adjustments are a bit odd, we need to manually parse the metric requests to get this information
            var virtual_rail_requests = data.UdasIntervalMetricRequests.Where(y => y.Value.MetricId != null && (y.Value.MetricId.ToLower().EndsWith("_adjustment") || y.Value.MetricId.ToLower().EndsWith("_adjustments") || y.Value.MetricId.ToLower().EndsWith("'")));
            // Virtual rails are metric requests whose ID ends in '_adjustment', '_adjustments' or
            // an apostrophe, compared lower-cased. Each value that parses as a double becomes the
            // average current of an item named by its metric ID; values that do not parse are
            // skipped.
            foreach (var kvp in virtual_rail_requests)
            {
                // convert metric value to double
                double metricValue;
                if ( !double.TryParse(kvp.Value.ActualValueString, out metricValue) )
                    continue;

                var item = new DbBdPowerRailItem(kvp.Value.MetricId);
                item.AvgI = metricValue;

                // Virtual items attach to the last key in enumeration order. If that key is not
                // already a '_VirtualMetrics' map, a new '<key>_VirtualMetrics' map is created; it
                // then becomes the last key, so later virtual metrics join it. With an empty map
                // the metrics are dropped, and Add throws on a repeated metric ID.
                if (runToPowerRailItemsMap.Count > 0)
                {
                    string lastKey = runToPowerRailItemsMap.Keys.Last();
                    if ( lastKey.Contains("VirtualMetrics") )
                        runToPowerRailItemsMap[lastKey].Add(kvp.Value.MetricId, item);
                    else
                        runToPowerRailItemsMap[lastKey + "_VirtualMetrics"] = new Dictionary<string, DbBdPowerRailItem>()
                        {
                            { kvp.Value.MetricId, item }
                        };
                }
            }
            #endregion

            return StatusResult.Success;
        }

        /// <summary>
        /// Handles parsing power rails when a use case file is NOT provided
        /// </summary>
        /// <param name="udasDirectory"></param>
        /// <param name="powerRailItems"></param>
        /// <returns></returns>
        public static StatusResult ParsePowerRailsWithoutUseCase(string udasDirectory, out Dictionary<string, DbBdPowerRailItem> powerRailItems)
        {
            // Analyses every channel with Interval(true) instead of times taken from a use case.
            return ParsePowerRailsWithinInterval(new Interval(true), udasDirectory, out powerRailItems);
        }

        /// <summary>
        /// Parses the UDAS log in udasDirectory and computes statistics per channel over one
        /// interval. It takes min, max, average and standard deviation for current, voltage and
        /// power, plus DMM statistics from the ideal-current waveform. Items are keyed by ID
        /// without regard to case. A log parse error is returned; a failing channel or waveform is
        /// logged and skipped.
        /// </summary>
        public static StatusResult ParsePowerRailsWithinInterval(Interval interval, string udasDirectory, out Dictionary<string, DbBdPowerRailItem> powerRailItems)
        {
            powerRailItems = new Dictionary<string, DbBdPowerRailItem>(StringComparer.InvariantCultureIgnoreCase);

            //load the UDAS log from the directory
            UdasLogParser logParser = new UdasLogParser();
            UdasLog udasLog;

            StatusResult result = logParser.ParseUdasLogFromDirectory(udasDirectory, out udasLog);

            if (result.HasError)
                return result;

            //now lets get the waveform stats for each power rail
            foreach (var channel in udasLog.Channels)
            {
                //create an item for this power rail
                DbBdPowerRailItem item = new DbBdPowerRailItem(channel.Key);

                IntervalAggregateNumberDataResult[] iaItems, vaItems, paItems, singleItems;

                // Keeps the single-waveform pass below from recomputing, and overwriting, what the
                // derived pass has already set.
                HashSet<WaveformType> processedWaveformTypes = new HashSet<WaveformType>();

                //first try getting all the stats as derived stats, this will be the most accurate
                if (channel.IncludedWaveformTypes.Contains(WaveformType.Derived))
                {
                    // Only one interval goes in, so each result array is read at index 0. A
                    // derived failure skips the whole channel, so no item is stored for it.
                    result = channel.ParsePowerWaveformIntervalsAggregateStats(new Interval[]{interval}, out iaItems, out vaItems, out paItems, true);

                    if (result.HasError)
                    {
                        Log.Error.WriteLine(result.ToString());
                        continue;
                    }

                    // The derived parse already covers current and voltage, so those types are
                    // marked done. Power statistics are set only on this path.
                    processedWaveformTypes.Add(WaveformType.Derived);
                    processedWaveformTypes.Add(WaveformType.Current);
                    processedWaveformTypes.Add(WaveformType.Voltage);

                    item.MinI = iaItems[0].Data.Min;
                    item.MaxI = iaItems[0].Data.Max;
                    item.AvgI = iaItems[0].Data.Avg;
                    item.StdDevI = iaItems[0].Data.StdDev;

                    item.MinV = vaItems[0].Data.Min;
                    item.MaxV = vaItems[0].Data.Max;
                    item.AvgV = vaItems[0].Data.Avg;
                    item.StdDevV = vaItems[0].Data.StdDev;

                    item.MinP = paItems[0].Data.Min;
                    item.MaxP = paItems[0].Data.Max;
                    item.AvgP = paItems[0].Data.Avg;
                    item.StdDevP = paItems[0].Data.StdDev;
                }

                foreach (var wType in channel.IncludedWaveformTypes)
                {
                    //skip if we have already processed this (i.e., we did a derived parse and populated the various aggregates with this data)
                    if (processedWaveformTypes.Contains(wType))
                        continue;

                    processedWaveformTypes.Add(wType);

                    // A failing waveform type is logged and skipped, and the item is still stored
                    // with whatever the other types filled in.
                    result = channel.ParseSingleWaveformIntervalsAggregateStats(new Interval[]{interval}, wType, out singleItems);
                    if (result.HasError)
                    {
                        Log.Error.WriteLine(result.ToString());
                        continue;
                    }

                    if (wType == WaveformType.Current)
                    {
                        item.MinI = singleItems[0].Data.Min;
                        item.MaxI = singleItems[0].Data.Max;
                        item.AvgI = singleItems[0].Data.Avg;
                        item.StdDevI = singleItems[0].Data.StdDev;
                    }
                    else if (wType == WaveformType.Voltage)
                    {
                        item.MinV = singleItems[0].Data.Min;
                        item.MaxV = singleItems[0].Data.Max;
                        item.AvgV = singleItems[0].Data.Avg;
                        item.StdDevV = singleItems[0].Data.StdDev;
                    }
                    else if (wType == WaveformType.IdealCurrent)
                    {
                        // Ideal-current statistics fill the DMM fields. Other waveform types are
                        // marked processed, but their statistics are not stored.
                        item.MinDmm = singleItems[0].Data.Min;
                        item.MaxDmm = singleItems[0].Data.Max;
                        item.AvgDmm = singleItems[0].Data.Avg;
                        item.StdDevDmm = singleItems[0].Data.StdDev;
                    }
                }

                // A later channel whose ID differs only in case replaces the earlier one in this
                // case-insensitive map.
                powerRailItems[item.ID] = item;
            }

            return StatusResult.Success;
        }
        #endregion

        #region Parsing UDAS Items

        /// <summary>
        /// Handles getting UDAS data for a run directory
        /// </summary>
        /// <param name="testRunDirectory"></param>
        /// <param name="testCaseDirectory"></param>
        /// <param name="testCaseId"></param>
        /// <param name="pllDumpItems"></param>
        /// <param name="clockDumpItems"></param>
        /// <param name="gdhsDumpItems"></param>
        /// <param name="runToPowerRailItemsMap"></param>
        /// <returns></returns>
        private static StatusResult GetTestCaseDataForSingleRun(string testSuiteDirectory, string testRunDirectory, bool intervalsBreakDown, bool outputForCpdm, bool outputForQute, out Dictionary<string, TestCaseData> testCaseDatas)
        {
            // Handles -tcpath: the run folder's parent is treated as the test case, and a single
            // TestCaseData is built for it. For 'D:\suite\lcd04a\Run1', the test case folder is
            // 'D:\suite\lcd04a' and the ID is 'lcd04a'.
            StatusResult result = new StatusResult();
            testCaseDatas = new Dictionary<string, TestCaseData>(StringComparer.InvariantCultureIgnoreCase);

            // The test id is taken from the parent folder of the run path. A path without a
            // directory separator makes LastIndexOf return -1 and Substring throw.
            string testCaseDirectory = testRunDirectory.Substring(0,testRunDirectory.LastIndexOf(Path.DirectorySeparatorChar));

            // With a trailing separator, as in '...\Run1\', the cut falls on that last character.
            // The run folder itself then becomes the test case and the ID is 'Run1'.
            string testId = Path.GetFileName(testCaseDirectory);

            // These start null and are filled only when the given run folder is itself a 'dumps'
            // folder.
            Dictionary<string, PllDumpItem> pllDumpItems = null;
            Dictionary<string, ClockDumpItem> clockDumpItems = null;
            Dictionary<string, GdhsDumpItem> gdhsDumpItems = null;
            Dictionary<string, ScoresDumpItem> scoresItems = null;
            string pmuDumpItemPath = null;
            Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap = new Dictionary<string, Dictionary<string, DbBdPowerRailItem>>(StringComparer.InvariantCultureIgnoreCase);

            // The dump dictionaries are passed by reference, so whatever GetTestCaseData parses
            // into them comes back here, as runToPowerRailItemsMap, which is mutated in place,
            // carries its results back.
            result = GetTestCaseData(testRunDirectory, testCaseDirectory, testId, ref pllDumpItems, ref clockDumpItems, ref gdhsDumpItems, scoresItems, runToPowerRailItemsMap, intervalsBreakDown, outputForCpdm, outputForQute);

            if (result.HasError)
                return result;


            // The scores stored in TestCaseData come from this call, made when the test case
            // folder is named 'results' in any case. A scores error is logged, and the data is
            // still returned.
            if (Path.GetFileName(testCaseDirectory).ToLower() == "results")
            {
                Log.WriteLineFormat("Parsing Scores");

                result = ScoresDumpParser.GetScores
                        (testCaseDirectory, out scoresItems);

                if (result.HasError)
                    Log.Error.WriteLine(result.ErrorMessage);
            }

            TestCaseData testCaseData = new TestCaseData(testId, pllDumpItems, clockDumpItems, gdhsDumpItems, pmuDumpItemPath, scoresItems, runToPowerRailItemsMap);

            testCaseDatas[testCaseData.TestCaseId] = testCaseData;

            return StatusResult.Success;
        }

        /// <summary>
        /// Handles getting UDAS data for multiple run directories inside a test case
        /// </summary>
        /// <param name="testSuiteDirectory"></param>
        /// <param name="testCaseDatas"></param>
        /// <returns></returns>
        private static StatusResult GetTestCaseDatas(string testSuiteDirectory, bool intervalsBreakDown, bool outputForCpdm, bool outputForQute, out Dictionary<string, TestCaseData> testCaseDatas)
        {
            // Default mode: every subfolder of the suite is a test case, and every subfolder of
            // that is passed to GetTestCaseData as a run or dumps folder. The dump dictionaries
            // and the rail map are shared by all runs of one test case. Runs 'Run1_a' and 'Run1_b'
            // both get the key 'Run1', so the later one replaces the earlier.
            StatusResult result = new StatusResult();

            if (!Directory.Exists(testSuiteDirectory))
            {
                testCaseDatas = null;
                return StatusResult.ErrorFormat("Test Suite Directory does not exist at path '{0}'", testSuiteDirectory);
            }

            testCaseDatas = new Dictionary<string, TestCaseData>(StringComparer.InvariantCultureIgnoreCase);

            foreach (string directory in Directory.GetDirectories(testSuiteDirectory))
            {
                //get the test id from the final part of the directory, these are the test results
                string testId = Path.GetFileName(directory);

                Log.Header("Scanning " + testId);

                Dictionary<string, PllDumpItem> pllDumpItems = null;
                Dictionary<string, ClockDumpItem> clockDumpItems = null;

                Dictionary<string, GdhsDumpItem> gdhsDumpItems = null;
                Dictionary<string, ScoresDumpItem> scoresItems = null;
                string pmuDumpItemPath = null;
                Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap = new Dictionary<string, Dictionary<string, DbBdPowerRailItem>>(StringComparer.InvariantCultureIgnoreCase);

                foreach (string testRunDirectory in Directory.GetDirectories(directory))
                {
                    // A failing run is logged and the next run is parsed, so a run's error does
                    // not end the scan.
                    result = GetTestCaseData(testRunDirectory, directory, testId, ref pllDumpItems, ref clockDumpItems, ref gdhsDumpItems, scoresItems, runToPowerRailItemsMap, intervalsBreakDown, outputForCpdm, outputForQute);
                    // The PMU check comes before the error check, so a crash run is searched for
                    // its CSV even when its UDAS parsing failed. When several crash runs have the
                    // file, the last one found wins.
                    if (Path.GetFileName(testRunDirectory).EndsWith("ForcedDeviceCrash"))
                        {
                        Log.WriteLineFormat("Checking PMU logs");
                        string pmuPath = Path.Combine(testRunDirectory, "mpssperf_circular_buffer_dump.csv");
                        if (File.Exists(pmuPath))
                            {
                            pmuDumpItemPath = pmuPath;
                            Log.WriteLineFormat(pmuDumpItemPath);
                        }
                        else
                            Log.WriteLineFormat("Can't find PMU logs");
                    }
                    if (result.HasError)
                    {
                        Log.Error.WriteLine(result.ErrorMessage);
                        continue;
                    }
                }

                // Scores are read once per test case, from the test case folder, after all its
                // runs.
                if (Path.GetFileName(directory).ToLower() == "results")
                {
                    Log.WriteLineFormat("Parsing Scores");

                    result = ScoresDumpParser.GetScores
                            (directory, out scoresItems);

                    if (result.HasError)
                        Log.Error.WriteLine(result.ErrorMessage);
                }

                TestCaseData testCaseData = new TestCaseData(testId, pllDumpItems, clockDumpItems, gdhsDumpItems, pmuDumpItemPath, scoresItems, runToPowerRailItemsMap);
            
                testCaseDatas[testCaseData.TestCaseId] = testCaseData;
                Log.NewLine();
            }

            return StatusResult.Success;
        }
        /// <summary>
        /// A folder counts as a UDAS folder when its own files, not its subfolders, include
        /// 'params.scl' in any case.
        /// </summary>
        public static bool CheckUDASFolder(string needCheckDirectory)
        {
            foreach (string filePath in Directory.GetFiles(needCheckDirectory))
            {
                if (Path.GetFileName(filePath).ToLower() == "params.scl")
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Find the all UDAS data from a whole directory
        /// </summary>
        /// <param name="testDirectory"></param>
        /// <param name="testCaseDatas"></param>
        /// <returns></returns>
        private static StatusResult GetTestCaseDatasByPath(string testDirectory, ref Dictionary<string, TestCaseData> testCaseDatas)
        {
            // Manual mode walks testDirectory depth first. Each UDAS folder becomes its own test
            // case 'TestData_N', with one rail map parsed over the whole log. Subfolder errors are
            // logged and the walk goes on, so only a missing top directory fails the call.
            StatusResult result = new StatusResult();

            if (!Directory.Exists(testDirectory))
            {
                return StatusResult.ErrorFormat("Test Directory does not exist at path '{0}'", testDirectory);
            }

            // checking UDAS directory
            if (CheckUDASFolder(testDirectory))
            {
                // for naming multiple csvs in testsuite
                caseNumbers++;
                // The counter is incremented first, so the first folder found is 'TestData_1'.
                // Numbers follow the visiting order, with a parent before its children.
                string testCaseId = "TestData_" + caseNumbers;

                // rename directory name in Excel
                string testFolderName = "";

                // The run key is built from the path. For suite 'D:\suite' and folder
                // 'D:\suite\a\b' it is 'suite_a_b', and the suite folder itself gives just
                // 'suite'. The Substring relies on TestSuiteDirectory not ending in a separator,
                // because the +1 skips one character.
                Log.WriteLine("Find UDAS folder '" + testDirectory + "', Named '" + testCaseId + "' at Excel sheets");

                // rename search path name in the file name
                if ( testDirectory != options.TestSuiteDirectory )
                    testFolderName = Path.GetFileName(options.TestSuiteDirectory) + "_" + testDirectory.Substring(options.TestSuiteDirectory.Length + 1).Replace(Path.DirectorySeparatorChar, '_');
                else
                    testFolderName = Path.GetFileName(testDirectory);

                Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap = new Dictionary<string, Dictionary<string, DbBdPowerRailItem>>(StringComparer.InvariantCultureIgnoreCase);

                // Parse errors inside are only logged, so this branch returns an error only when
                // the folder no longer exists.
                result = GetTestCaseDataByPath(testDirectory, runToPowerRailItemsMap, testFolderName);

                if (result.HasError)
                {
                    return StatusResult.ErrorFormat("Error in get test case data at path '{0}'", testDirectory);
                }

                // Only the rail map is set; dump items, scores and the PMU path are left to the
                // defaults of TestCaseData.
                TestCaseData testCaseData = new TestCaseData(testCaseId: testCaseId, runToPowerRailItemsMap: runToPowerRailItemsMap);

                testCaseDatas[testCaseData.TestCaseId] = testCaseData;
                Log.NewLine();
            }

            // go look through inside directories
            foreach (string directory in Directory.GetDirectories(testDirectory))
            {
                // Recursion passes the same dictionary, so every nested UDAS folder adds its entry
                // to the caller's map.
                result = GetTestCaseDatasByPath(directory, ref testCaseDatas);

                if (result.HasError)
                {
                    Log.WriteLine(result.ErrorMessage);
                    continue;
                }

            }

            return StatusResult.Success;
        }

        /// <summary>
        /// Handles getting UDAS data for a specified directory
        /// </summary>
        /// <param name="testDirectory"></param>
        /// <returns></returns>
        public static StatusResult GetTestCaseData(string testRunDirectory, string testCaseDirectory, string testCaseId, ref Dictionary<string, PllDumpItem> pllDumpItems, ref Dictionary<string, ClockDumpItem> clockDumpItems, ref Dictionary<string, GdhsDumpItem> gdhsDumpItems, Dictionary<string, ScoresDumpItem> scoreItems, Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap, bool intervalsBreakdown, bool outputForCpdm, bool outputForQute)
        {
            // Two kinds of folder are handled. A folder named 'dumps', in any case, fills the
            // clock, GDHS and PLL dictionaries through ref. Any other folder is a run whose UDAS
            // subfolder provides power rails. Only a missing UDAS folder makes this method return
            // an error.
            if (Path.GetFileName(testRunDirectory).ToLower() == "dumps")
            {
                foreach (string file in Directory.GetFiles(testRunDirectory))
                {
                    StatusResult result = new StatusResult();

                    // File names must match exactly after lower-casing, and each dump file
                    // replaces the dictionary passed by ref.
                    if (Path.GetFileName(file).ToLower() == "clock_rpm.txt")
                    {
                        Log.WriteLineFormat("Parsing 'clock_rpm.txt'");

                        result = ClockFrequencyDumpParser.GetItems(File.ReadAllText(file), out clockDumpItems);

                    }
                    else if (Path.GetFileName(file).ToLower() == "gdhs.txt")
                    {
                        Log.WriteLineFormat("Parsing 'gdhs.txt'");

                        result = GdhsDumpParser.GetItems(File.ReadAllText(file), out gdhsDumpItems);
                    }
                    else if (Path.GetFileName(file).ToLower() == "pll_rpm.txt")
                    {
                        Log.WriteLineFormat("Parsing 'pll_rpm.txt'");
                        result = PllDumpParser.GetItems(File.ReadAllText(file), out pllDumpItems);

                    }

                }
            }
            else
            {
                string runName = Path.GetFileName(testRunDirectory);
                // The run key is the folder name up to the first underscore, so 'Run2_lowpower'
                // gives 'Run2'. A name that starts with '_' or has no underscore is kept whole.
                int index = runName.IndexOf("_");

                if (index > 0)
                    runName = runName.Substring(0, index);
                string li2FilePath = null;

                // Exactly one top-level file ending in '_li2.xlsx' selects the use-case path. The
                // '~$' lock files Excel leaves next to open workbooks are excluded, and zero or
                // several candidates fall back to whole-log parsing.
                string[] potentialLi2Files = Directory.GetFiles(testRunDirectory, "*.xlsx", SearchOption.TopDirectoryOnly).Where(f => f.EndsWith("_li2.xlsx")).Where(f => !f.Contains(Path.DirectorySeparatorChar + "~$")).ToArray();
                if (potentialLi2Files.Length == 1 && File.Exists(potentialLi2Files[0]))
                    li2FilePath = potentialLi2Files[0];

                string udasDirectory = Path.Combine(testRunDirectory, "UDAS");

                if (!Directory.Exists(udasDirectory))
                    return StatusResult.Error("UDAS Directory not found.", null);

                Dictionary<string, DbBdPowerRailItem> powerRailItems = null;

                if (li2FilePath == null)
                {
                    Log.WriteLineFormat("Parsing Power Rails Without Use Case For '{0} - {1}'", testCaseId, runName);

                    StatusResult result = ParsePowerRailsWithoutUseCase(udasDirectory, out powerRailItems);

                    if (result.HasError)
                        Log.Error.WriteLine(result.ToString());
                }
                else
                {
                    Log.WriteLineFormat("Parsing Power Rails With Use Case For '{0} - {1}'", testCaseId, runName);
                    // QDSS is optional, and a missing qdss.txt is passed as null.
                    string qdssLogFilePath = Path.Combine(testRunDirectory, "QDSS", "qdss.txt");
                    if (!File.Exists(qdssLogFilePath))
                        qdssLogFilePath = null;

                    string outputFilePath;
                    List<string> stateTreeOutputFilePaths;

                    // The use-case path writes straight into runToPowerRailItemsMap and leaves
                    // powerRailItems null, so no entry is added below.
                    StatusResult result = ParsePowerRailsWithUseCase(li2FilePath, testRunDirectory, out outputFilePath, out stateTreeOutputFilePaths, outputForCpdm, outputForQute, udasDirectory, qdssLogFilePath, testCaseId, runName, intervalsBreakdown, runToPowerRailItemsMap);
                   
                    if (result.HasError)
                        Log.Error.WriteLine(result.ToString());
                }

                // Without a use case, the whole-log rails are stored under the run key and replace
                // any earlier run with the same key.
                if(powerRailItems!=null)
                    runToPowerRailItemsMap[runName] = powerRailItems;

            }
            if (Path.GetFileName(testCaseDirectory).ToLower() == "results")
            {
                Log.WriteLineFormat("Parsing Scores");

                StatusResult result = ScoresDumpParser.GetScores(testCaseDirectory, out scoreItems);
                if (result.HasError)
                    Log.Error.WriteLine(result.ErrorMessage);
            }
            return StatusResult.Success;
        }

        /// <summary>
        /// Manual-mode counterpart of GetTestCaseData: parses the folder as a UDAS log over the
        /// whole log and stores the rails under testRunName. Parse errors are only logged, so a
        /// missing folder is the only error returned.
        /// </summary>
        public static StatusResult GetTestCaseDataByPath(string udasDirectory, Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap, string testRunName)
        {
            if (!Directory.Exists(udasDirectory))
                return StatusResult.Error("UDAS Directory not found.", null);

            Dictionary<string, DbBdPowerRailItem> powerRailItems = null;
                    Log.WriteLineFormat("Parsing Power Rails For '{0}'", udasDirectory);

                    StatusResult result = ParsePowerRailsWithoutUseCase(udasDirectory, out powerRailItems);

                    if (result.HasError)
                        Log.Error.WriteLine(result.ToString());
            

            if (powerRailItems != null)
                runToPowerRailItemsMap[testRunName] = powerRailItems;

            

            return StatusResult.Success;
        }

        /// <summary>
        /// Get test suite situations, then fill into excel sheet
        /// </summary>
        /// <param name="testSuiteDirectory"></param>
        /// <returns></returns>
        public static StatusResult GetTestSuiteMetrics(string testSuiteDirectory, out JsonMetricData metricData)
        {
            // metricData stays null unless a single metrics file is found and parsed.
            metricData = null;
            if (!Directory.Exists(testSuiteDirectory))
                return StatusResult.ErrorFormat("Test Suite Directory does not exist at path '{0}'", testSuiteDirectory);
            // find possible test suite configruation file name path
            string configFilePath = null;

            // Only a single top-level *metrics.json is used. None, or several, leave metricData
            // null, and the QUTE dashboard then gets its run rows without station data or metrics.
            string[] potentialMetricFile = Directory.GetFiles(testSuiteDirectory, "*.json", SearchOption.TopDirectoryOnly).Where(f => f.EndsWith("metrics.json")).ToArray();
            if (potentialMetricFile.Length == 1 && File.Exists(potentialMetricFile[0]))
                configFilePath = potentialMetricFile[0];

            // start parsing
            if (configFilePath != null)
            {
                Log.WriteLineFormat("Parsing 'metrics.json'");

                // A parse error is logged and not returned, so a malformed file does not stop the
                // run; metricData is then whatever the parser left.
                StatusResult result = MetricDataParser.GetItems(File.ReadAllText(configFilePath), out metricData);

                if (result.HasError)
                    Log.Error.WriteLine(result.ToString());
            }

            Log.NewLine();
            return StatusResult.Success;
        }

        #endregion 
        #endregion
    }
}
