/*
 * Runs the program end to end, one scenario per test. Each test builds a suite folder with Suite
 * and writes rail CSVs, dump files, score files or use-case workbooks into it. It then calls Run
 * with a command line and reads back the console text, the dumps workbook or the filled template.
 * Each test works in its own Suite inside a using block. Each string given to Template names a
 * sheet on its first line and gives rows below, with cells split at '|'. Expected numbers all
 * trace back to the few samples written, so changing a fixture means redoing the arithmetic in the
 * asserts.
 */
using ClosedXML.Excel;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>One test per way of running the command line, each through the program's entry point.</summary>
public class CommandLineTests
{
    internal const string RailsTemplate = "Template\nChannel|V (Volts)|I (mA)|Power (mW)\n0";
    /// <summary>
    /// A Score sheet whose header names Run1 to Run3 in columns B to D but lists no tests.
    /// </summary>
    internal const string ScoreSheet = "Score\nRaw Results|Run1|Run2|Run3";
    /// <summary>
    /// Two samples at 0 and 1000 ns. The currents 100 and 300 average 200 mA, the voltage stays 4
    /// V, and power averages (400 + 1200) / 2 = 800 mW.
    /// </summary>
    internal const string Vbat = "time_ns,Current,Voltage\n0,100,4\n1000,300,4\n";

    [Fact]
    public void WrongCommandLinePrintsUsage()
    {
        using (Suite suite = new Suite())
        {
            // An empty command line and a '-template' flag with no value after it both print the
            // usage text, with 'Example Usage:' after the '-dir' description.
            foreach (string[] args in new[] { new string[0], new[] { "-dir", suite.Dir, "-template" } })
            {
                string output = suite.Run(args);
                int usage = output.IndexOf("Test Suite Directory Path following the '-dir' flag");
                Assert.True(usage >= 0 && output.IndexOf("Example Usage:") > usage, output);
            }

            // A '-tcpath' to a folder that was never made gives the not-exist message, and the run
            // does not report success.
            string missing = suite.Run("-dir", suite.Dir, "-tcpath", Path.Combine(suite.Dir, "VIDEO", "Run1"));
            Assert.Contains("The provided testcase paths " + Path.Combine(suite.Dir, "VIDEO", "Run1") + " does not exist.", missing);
            Assert.DoesNotContain("Execution finished successfully", missing);
        }
    }

    [Fact]
    public void WholeSuiteWithoutTemplateWritesDumpsWorkbook()
    {
        using (Suite suite = new Suite())
        {
            // Run2_cold appears as Run2 in both the Summary and the sheet name, so the part after
            // the underscore is dropped.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat).Rail("VIDEO/Run2_cold/UDAS", "0:VBAT", Vbat);

            string output = suite.Run("-dir", suite.Dir);

            Assert.Contains("WARNING: No template file provided, will only output to generic excel file", output);
            Assert.Contains("Execution finished successfully in", output);
            using (XLWorkbook dumps = suite.Dumps())
            {
                // Without a template, the Clocks, GDHS and PLL sheets still exist even though no
                // dump files were written.
                Assert.Equal(new[] { "Summary", "Clocks", "GDHS", "PLL", "VIDEO - Run1", "VIDEO - Run2" }, dumps.Worksheets.Select(w => w.Name));
                // One Summary row per run.
                Assert.Equal(new[] { "Run1:200", "Run2:200" }, new[] { 2, 3 }.Select(r => dumps.Text("Summary", "A" + r) + ":" + dumps.Text("Summary", "B" + r)).OrderBy(t => t));
                // Each rail row holds its ID in A, then average current, voltage and power in B to
                // D, all from Vbat.
                Assert.Equal("0:VBAT", dumps.Text("VIDEO - Run1", "A2"));
                Assert.Equal(200, dumps.Number("VIDEO - Run1", "B2"));
                Assert.Equal(4, dumps.Number("VIDEO - Run1", "C2"));
                Assert.Equal(800, dumps.Number("VIDEO - Run1", "D2"));
            }
        }
    }

    [Fact]
    public void DumpTablesReachBothWorkbooks()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat)
                .File("VIDEO/dumps/clock_rpm.txt", "gcc_cpu_clk,1200\n")
                .File("VIDEO/dumps/gdhs.txt", "gdsc_gpu,On\n")
                .File("VIDEO/dumps/pll_rpm.txt", "gpll0,Off\n");
            // The Clocks template puts the test case name in B1 and gcc_cpu_clk in row 3, with UPM
            // in B and Measured in C. PLL and GDHS list names below a header row whose B cell is
            // the test case.
            string template = suite.Template("Clocks\n|VIDEO\nClocks|UPM|Measured\ngcc_cpu_clk|1000", "PLL\nSwitch Name|VIDEO\ngpll0",
                "GDHS\nGDHS|VIDEO\ngdsc_gpu", ScoreSheet);

            suite.Run("-dir", suite.Dir, "-template", template);

            using (XLWorkbook dumps = suite.Dumps())
            {
                // The dumps workbook copies each table with the test case as column header. GDHS
                // and PLL states are upper-cased there, while the template gets 'On' and 'Off' as
                // written in the files.
                Assert.Equal(new[] { "VIDEO", "gcc_cpu_clk", "1200" }, new[] { "B1", "A2", "B2" }.Select(c => dumps.Text("Clocks", c)));
                Assert.Equal(new[] { "VIDEO", "gdsc_gpu", "ON" }, new[] { "B1", "A2", "B2" }.Select(c => dumps.Text("GDHS", c)));
                Assert.Equal(new[] { "VIDEO", "gpll0", "OFF" }, new[] { "B1", "A2", "B2" }.Select(c => dumps.Text("PLL", c)));
            }
            using (XLWorkbook output = suite.Output())
            {
                // The dump value 1200 lands in the Measured column, beside the template's UPM
                // value of 1000.
                Assert.Equal(1200, output.Number("Clocks", "C3"));
                Assert.Equal("Off", output.Text("PLL", "B2"));
                Assert.Equal("On", output.Text("GDHS", "B2"));
            }
        }
    }

    [Fact]
    public void TemplateGetsPowerRailSheetPerRun()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat);

            suite.Run("-dir", suite.Dir, "-template", suite.Template(RailsTemplate, ScoreSheet));

            using (XLWorkbook output = suite.Output())
            {
                // The run sheet is added after the template's own sheets and is named from the
                // test case and a run count.
                Assert.Equal(new[] { "Template", "Score", "VIDEO (1)" }, output.Worksheets.Select(w => w.Name));
                Assert.Equal(4, output.Number("VIDEO (1)", "B2"));
                Assert.Equal(200, output.Number("VIDEO (1)", "C2"));
                Assert.Equal(800, output.Number("VIDEO (1)", "D2"));
            }
        }
    }

    [Fact]
    public void PmuDumpOfCrashRunFillsTestSheet()
    {
        using (Suite suite = new Suite())
        {
            // A buffer dump in a folder named after the run with 'ForcedDeviceCrash' appended is
            // copied cell for cell, header included, into the template's 'video_p' sheet.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat)
                .File("VIDEO/Run1ForcedDeviceCrash/mpssperf_circular_buffer_dump.csv", "time,event\n100,wake\n");

            suite.Run("-dir", suite.Dir, "-template", suite.Template("video_p", ScoreSheet));

            using (XLWorkbook output = suite.Output())
            {
                Assert.Equal(new[] { "time", "event", "100", "wake" }, new[] { "A1", "B1", "A2", "B2" }.Select(c => output.Text("video_p", c)));
                // The time value is stored as a number, not as text.
                Assert.Equal(100, output.Number("video_p", "A2"));
            }
        }
    }

    [Fact]
    public void ScoresGoUnderTheirRunColumns()
    {
        using (Suite suite = new Suite())
        {
            // Score files are Results/<run>.csv with one 'test,score' pair per line. There is no
            // Run2 file, and Run3 and Run5 lack Video.
            suite.File("Results/Run1.csv", "Browser,1520\nGraphics,88.5\nVideo,30\n").File("Results/Run3.csv", "Browser,1500\nGraphics,87\n")
                .File("Results/Run5.csv", "Browser,1490\nGraphics,86\n");

            // The empty header cell in column E moves Run5 to column F, so scores go by the run
            // name in the header, not by run order.
            suite.Run("-dir", suite.Dir, "-template", suite.Template("Score\nRaw Results|Run1|Run2|Run3||Run5\nGraphics\nBrowser\nVideo"));

            using (XLWorkbook output = suite.Output())
            {
                // Graphics is the first row below the header, so its scores land in row 2 of
                // columns B, D and F.
                Assert.Equal(new double[] { 88.5, 87, 86 }, new[] { "B2", "D2", "F2" }.Select(c => output.Number("Score", c)));
                Assert.Equal(new double[] { 1520, 1500, 1490 }, new[] { "B3", "D3", "F3" }.Select(c => output.Number("Score", c)));
                // Run2 has no score file, so its column stays empty.
                Assert.True(output.Worksheet("Score").Cell("C2").IsEmpty());
                // A test missing from a run's scores leaves its cell empty.
                Assert.Equal(30, output.Number("Score", "B4"));
                Assert.True(output.Worksheet("Score").Cell("D4").IsEmpty());
            }
        }
    }

    [Fact]
    public void SingleRunReadsThatRunOnly()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat).Rail("VIDEO/Run2/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,50,4\n");

            // -tcpath limits the run to the Run2 folder, whose single sample gives 50 mA. Run1
            // gets no sheet.
            string output = suite.Run("-dir", suite.Dir, "-tcpath", System.IO.Path.Combine(suite.Dir, "VIDEO", "Run2"));

            Assert.Contains("Execution finished successfully in", output);
            using (XLWorkbook dumps = suite.Dumps())
            {
                Assert.Equal(new[] { "Summary", "Clocks", "GDHS", "PLL", "VIDEO - Run2" }, dumps.Worksheets.Select(w => w.Name));
                Assert.Equal(50, dumps.Number("VIDEO - Run2", "B2"));
            }
        }
    }

    [Fact]
    public void ManualBreakdownNamesEachUdasFolderTestData()
    {
        using (Suite suite = new Suite())
        {
            // Neither folder follows the test case/run layout, and under -manual each is taken as
            // its own test data folder.
            suite.Rail("A/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,8,4\n").Rail("B/C", "0:VBAT", "time_ns,Current,Voltage\n0,50,4\n");
            // caseNumbers is static, so it is reset here to get TestData_1 and TestData_2 whatever
            // test ran before.
            DB_BD_Data_Parser.DbBdDataParser.caseNumbers = 0;

            suite.Run("-dir", suite.Dir, "-manual", "-template", suite.Template(RailsTemplate, ScoreSheet));

            using (XLWorkbook dumps = suite.Dumps())
            {
                // Under -manual the dumps workbook holds only Summary, with each folder named from
                // its path joined by underscores.
                Assert.Equal(new[] { "Summary" }, dumps.Worksheets.Select(w => w.Name));
                Assert.Equal(new[] { "SUITE_A_UDAS:8", "SUITE_B_C:50" }, new[] { 2, 3 }.Select(r => dumps.Text("Summary", "A" + r) + ":" + dumps.Text("Summary", "B" + r)).OrderBy(t => t));
            }
            // The values are sorted before comparing because this test does not fix which folder
            // gets TestData_1.
            using (XLWorkbook output = suite.Output())
                Assert.Equal(new double[] { 8, 50 }, new[] { "TestData_1", "TestData_2" }.Select(s => output.Number(s, "C2")).OrderBy(v => v));
        }
    }

    [Fact]
    public void UseCaseGivesPowerPerIntervalAndVirtualRails()
    {
        using (Suite suite = new Suite())
        {
            // Samples at 0, 1000 and 2000 ns carry 100, 200 and 300 mA.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,100,4\n1000,200,4\n2000,300,4\n");
            // x_id_sleep covers only the sample at 0 (100 mA). Run1_main covers 1000 to 2000 and
            // averages (200 + 300) / 2 = 250.
            suite.UseCase("VIDEO/Run1", "Intervals\nID|Enter (ns)|Exit (ns)\nx_id_sleep|0|0\nRun1_main|1000|2000", "Metrics\nMetric ID|Value\ncam'|3.25");

            // cam' gets a template row so that its metric value has a row to fill.
            suite.Run("-dir", suite.Dir, "-template", suite.Template(RailsTemplate + "\ncam'", ScoreSheet));

            using (XLWorkbook dumps = suite.Dumps())
            {
                // The interval named after the run fills the plain run sheet, and any other
                // interval gets the run name plus its ID.
                Assert.Equal(250, dumps.Number("VIDEO - Run1", "B2"));
                Assert.Equal(100, dumps.Number("VIDEO - Run1_x_id_sleep", "B2"));
            }
            using (XLWorkbook output = suite.Output())
            {
                // cam' sits in row 3 of the run sheet, with its metric value 3.25 in the current
                // column.
                Assert.Equal(250, output.Number("VIDEO (1)", "C2"));
                Assert.Equal(3.25, output.Number("VIDEO (1)", "C3"));
                // x_id_sleep becomes the '@sleep' sheet, named from the text after '_id_'.
                Assert.Equal(100, output.Number("VIDEO @sleep (1)", "C2"));
            }
        }
    }

    [Fact]
    public void IntervalsBreakdownReadsEachIntervalFromItsFolder()
    {
        using (Suite suite = new Suite())
        {
            // Each interval's samples come from the UDAS subfolder of that name: UDAS_main for
            // Run1_main and boot for boot.
            suite.Rail("VIDEO/Run1/UDAS/UDAS_main", "0:VBAT", "time_ns,Current,Voltage\n0,100,4\n1000,200,4\n")
                .Rail("VIDEO/Run1/UDAS/boot", "0:VBAT", "time_ns,Current,Voltage\n0,7,4\n5000,9,4\n");
            suite.UseCase("VIDEO/Run1", "Intervals\nID|Enter (ns)|Exit (ns)\nRun1_main|1000|1000\nboot|0|1", "Metrics\nMetric ID|Value");

            suite.Run("-dir", suite.Dir, "-intervalsbreakdown");

            using (XLWorkbook dumps = suite.Dumps())
            {
                // 200 is the sample at 1000 ns in UDAS_main. The boot figure 8 is the mean of 7
                // and 9 from its own folder.
                Assert.Equal(200, dumps.Number("VIDEO - Run1", "B2"));
                Assert.Equal(8, dumps.Number("VIDEO - Run1_boot", "B2"));
            }
        }
    }

    [Fact]
    public void CpdmSheetInUseCaseOutput()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat);
            suite.UseCase("VIDEO/Run1", "Intervals\nID|Enter (ns)|Exit (ns)\nRun1_main|0|1000", "Metrics\nMetric ID|Value");

            // -cpdm writes a separate workbook into the run folder, with a CPDM sheet listing the
            // interval IDs.
            suite.Run("-dir", suite.Dir, "-cpdm");

            using (XLWorkbook output = new XLWorkbook(System.IO.Path.Combine(suite.Dir, "VIDEO", "Run1", "video_li2_output.xlsx")))
                Assert.Equal(new[] { "ID", "Run1_main" }, new[] { "A1", "A2" }.Select(c => output.Text("CPDM", c)));
        }
    }

    /// <summary>
    /// Rows 1 to 16 hold station fields, with labels in A and values written to B. Row 17 is the
    /// run table header, and run rows start at 18.
    /// </summary>
    internal const string QuteSheet = "QUTE Dashboard\nPlatform Class\nSerial#*\nECID\nPlanned Config\nEngineering Experiment\nBrand\nModel\n" +
        "Software ID*\nSoftware Product\nSession Note\nVoltage\nAmbient Temp\nTester Sampling Rate\nAuthor\nDate\nPower Units\n" +
        "ID|Iteration|State|Measured mA|Sleep mA|Adjustment mA|Awake mA|Frame Rate|Notes";

    [Fact]
    public void QuteDashboardGetsStationBlockAndRunRows()
    {
        using (Suite suite = new Suite())
        {
            // suite_metrics.json supplies station fields and one test case entry, matched to VIDEO
            // iteration 1.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat)
                .File("suite_metrics.json", "{\"PlatformClass\": \"Phone\", \"EngineeringExperiment\": true, \"Voltage\": 3.8, \"PowerUnits\": \"mA\"," +
                    "\"TestCases\": [{\"Name\": \"VIDEO\", \"Iteration\": 1, \"State\": \"Awake\", \"Metrics\": {\"Frame Rate\": 29.97, \"Notes\": \"ok\"}}]}");
            // The total_adjustment metric fills Adjustment mA, and the -1 bounds leave the main
            // interval open at both ends.
            suite.UseCase("VIDEO/Run1", "Intervals\nID|Enter (ns)|Exit (ns)\nRun1_main|-1|-1", "Metrics\nMetric ID|Value\ntotal_adjustment|12.5");

            suite.Run("-dir", suite.Dir, "-qute", "-template", suite.Template(QuteSheet, ScoreSheet));

            using (XLWorkbook output = suite.Output())
            {
                IXLWorksheet sheet = output.Worksheet("QUTE Dashboard");
                // Rows 1, 5, 6, 11 and 16 are Platform Class, Engineering Experiment, Brand,
                // Voltage and Power Units. Brand is absent from the JSON and stays empty, and true
                // is written as TRUE.
                Assert.Equal(new[] { "Phone", "TRUE", "", "3.8", "mA" }, new[] { 1, 5, 6, 11, 16 }.Select(r => sheet.Cell(r, 2).Value.ToString()));
                // State Awake copies the measured 200 mA into Awake mA and leaves Sleep mA empty.
                // Frame Rate 29.97 comes out as 30.
                Assert.Equal(new[] { "VIDEO", "1", "Awake", "200", "", "12.5", "200", "30", "ok" }, sheet.Row(18).Cells(1, 9).Select(c => c.Value.ToString()));
            }
        }
        // Without a metrics.json the run rows are still written and the template saved.
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat);

            suite.Run("-dir", suite.Dir, "-qute", "-template", suite.Template(QuteSheet, ScoreSheet));

            // Platform Class stays empty, while the run row still gets test case, iteration and
            // measured current.
            using (XLWorkbook output = suite.Output())
                Assert.Equal(new[] { "", "VIDEO", "1", "200" }, new[] { "B1", "A18", "B18", "D18" }.Select(c => output.Text("QUTE Dashboard", c)));
        }
    }

    [Fact]
    public void SavedOutputGoesThroughExcelAndRunEndsCleanly()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat);

            // A template with only the Score sheet is enough for the run to save the populated
            // copy and finish without an error line.
            string output = suite.Run("-dir", suite.Dir, "-template", suite.Template(ScoreSheet));

            Assert.Contains("Saving populated template to '" + suite.Dir, output);
            Assert.Contains("Execution finished successfully in", output);
            Assert.DoesNotContain("ERROR", output);
            // Opening and disposing the saved output checks that the file was written and can be
            // read back.
            suite.Output().Dispose();
        }
    }
}
