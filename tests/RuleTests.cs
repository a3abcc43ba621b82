/*
 * Pins the rules behind the command-line runs: per-sample rail statistics, composite and missing
 * rails, and how template sheets are matched or added. It also covers how parse errors empty a
 * table, how interval bounds and virtual rails resolve, and how QUTE metrics match runs. Each test
 * sets up files through Suite, runs the program, and checks workbook cells together with warnings
 * and errors in the console text. Expected values are traced from the few samples written in each
 * test.
 */
using ClosedXML.Excel;
using System.Linq;
using Xunit;

/// <summary>The rules that the command line's runs rest on, through the program's entry point.</summary>
public class RuleTests
{
    [Fact]
    public void RailStatisticsArePerSampleOverTheRun()
    {
        using (Suite suite = new Suite())
        {
            // Two samples, 100 mA at 4 V and 300 mA at 2 V, give per-sample power of 400 and 600
            // mW. IdealCurrent (DMM) reads 99 and 301, and VREF has only a voltage column.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", "time_ns,Current,Voltage,IdealCurrent\n0,100,4,99\n1000,300,2,301\n")
                .Rail("VIDEO/Run1/UDAS", "1:VREF", "time_ns,Voltage\n0,1.5\n1000,1.5\n");

            suite.Run("-dir", suite.Dir);

            using (XLWorkbook dumps = suite.Dumps())
            {
                // Columns B to Q hold average, minimum, maximum and standard deviation, each for
                // I, V, P and DMM. Average P is (400 + 600) / 2 = 500, not 200 x 3 = 600, and the
                // standard deviation of 100 and 300 is 100.
                IXLRow vbat = dumps.Worksheet("VIDEO - Run1").Row(2);
                // Avg, Min, Max and population Std Dev of I, V, P (I x V per sample) and DMM.
                Assert.Equal(new double[] { 200, 3, 500, 200, 100, 2, 400, 99, 300, 4, 600, 301, 100, 1, 100, 101 },
                    vbat.Cells(2, 17).Select(c => c.GetDouble()));
                IXLRow vref = dumps.Worksheet("VIDEO - Run1").Row(3);
                Assert.Equal("1:VREF", vref.Cell(1).GetText());
                Assert.Equal(1.5, vref.Cell(3).GetDouble());
                // A rail without current keeps only its voltage, and its current and power cells
                // stay empty.
                Assert.True(vref.Cell(2).IsEmpty() && vref.Cell(4).IsEmpty());
            }
        }
    }

    [Fact]
    public void CompositeRowsSumAndNearZeroReadingsClamp()
    {
        using (Suite suite = new Suite())
        {
            // CX draws 50 mA at 0.8 V (40 mW) and MX 30 mA at 1.0 V (30 mW). NEAR and NEG read
            // below zero, and UNUSED has no template row.
            suite.Rail("VIDEO/Run1/UDAS", "3:CX", "time_ns,Current,Voltage\n0,50,0.8\n")
                .Rail("VIDEO/Run1/UDAS", "4:MX", "time_ns,Current,Voltage\n0,30,1.0\n")
                .Rail("VIDEO/Run1/UDAS", "5:NEAR", "time_ns,Current,Voltage\n0,-0.3,1.8\n")
                .Rail("VIDEO/Run1/UDAS", "6:NEG", "time_ns,Current,Voltage\n0,-2,1\n")
                .Rail("VIDEO/Run1/UDAS", "7:UNUSED", "time_ns,Current,Voltage\n0,1,1\n");
            // Template rows name rails by the number before the colon. '3_4' joins rails 3 and 4,
            // while '9' and the 8 in '3_8' have no data.
            string template = suite.Template("Template\nChannel|V (Volts)|I (mA)|Power (mW)\n3_4\n5\n6\n9\n3_8", CommandLineTests.ScoreSheet);

            string output = suite.Run("-dir", suite.Dir, "-template", template);

            using (XLWorkbook book = suite.Output())
            {
                IXLWorksheet sheet = book.Worksheet("VIDEO (1)");
                // 3_4: current and power summed, voltage averaged.
                Assert.Equal(new[] { 0.9, 80, 70 }, sheet.Row(2).Cells(2, 4).Select(c => c.GetDouble()));
                // -0.3 mA lies in [-0.5, 0]: current and power become 0.
                Assert.Equal(new[] { 1.8, 0, 0 }, sheet.Row(3).Cells(2, 4).Select(c => c.GetDouble()));
                // -2 mA lies outside the clamp range and is kept, giving -2 mW. Only its current
                // cell is shaded orange.
                Assert.Equal(new double[] { 1, -2, -2 }, sheet.Row(4).Cells(2, 4).Select(c => c.GetDouble()));
                Assert.Equal(XLColor.FromColor(System.Drawing.Color.Orange), sheet.Cell("C4").Style.Fill.BackgroundColor);
                Assert.Equal(XLFillPatternValues.None, sheet.Cell("B4").Style.Fill.PatternType);
                // 3_8 falls back to rail 3 alone (0.8 V, 50 mA, 40 mW), and rail 8 is reported
                // missing.
                Assert.Equal(new[] { 0.8, 50, 40 }, sheet.Row(6).Cells(2, 4).Select(c => c.GetDouble()));
            }
            // Reported rows count the header as row 1, so '9' is row 5.
            Assert.Contains("WARNING: Missing data for power rail with ID='9' for Sheet 'VIDEO (1)' at Row '5'", output);
            Assert.Contains("WARNING: Missing data for power rail with ID='8' for Sheet 'VIDEO (1)' at Row '6'", output);
            // Rail 7 has data but no template row, which gives a separate kind of warning.
            Assert.Contains("WARNING: Missing row for power rail with ID='7' for Sheet 'VIDEO (1)'", output);
        }
    }

    [Fact]
    public void TemplateSheetsAreFoundByNameOrClonedFromTemplate()
    {
        using (Suite suite = new Suite())
        {
            // Three folders under VIDEO, plus one whose test case name is too long for a sheet
            // name.
            foreach (string run in new[] { "VIDEO/Run1", "VIDEO/Run2_cold", "VIDEO/Baseline", "A_TEST_NAME_OF_27_CHARACTERS/Run1" })
                suite.Rail(run + "/UDAS", "0:VBAT", CommandLineTests.Vbat);
            string template = suite.Template(CommandLineTests.RailsTemplate, "video (1)\nkept\nChannel|V (Volts)|I (mA)|Power (mW)\n0", CommandLineTests.ScoreSheet);

            string output = suite.Run("-dir", suite.Dir, "-template", template);

            using (XLWorkbook book = suite.Output())
            {
                // The template's 'video (1)' is matched to a VIDEO run regardless of case and kept
                // in place. One more VIDEO sheet is added after Score, and the long name gets no
                // sheet.
                Assert.Equal(new[] { "Template", "video (1)", "Score", "VIDEO (2)" }, book.Worksheets.Select(w => w.Name));
                // The matched sheet keeps its own text in A1, so its header sits on row 2 and the
                // rail lands in row 3.
                Assert.Equal("kept", book.Text("video (1)", "A1"));
                Assert.Equal(200, book.Number("video (1)", "C3"));
                Assert.Equal(200, book.Number("VIDEO (2)", "C2"));
            }
            // Adding ' (1)' makes this name longer than an Excel sheet name may be, so an error is
            // printed instead.
            Assert.Contains("ERROR: Error populating Power Rails Template For tab 'A_TEST_NAME_OF_27_CHARACTERS (1)'.  Ensure that the test case name is less than 26 characters long.", output);
        }
    }

    [Fact]
    public void UdasFileThatDoesNotParseLeavesTheRunWithoutRails()
    {
        using (Suite suite = new Suite())
        {
            // The second sample's current is 'abc'.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,100,4\n1000,abc,4\n");

            string output = suite.Run("-dir", suite.Dir);

            // The error counts the CSV header as the first line, and the file is named after the
            // rail number in '0:VBAT'.
            Assert.Contains("ERROR: Unable to parse line 3 of UDAS file '" + System.IO.Path.Combine(suite.Dir, "VIDEO", "Run1", "UDAS", "0.csv") + "'", output);
            // One bad line drops every rail of the run, leaving row 2 of its sheet blank.
            using (XLWorkbook dumps = suite.Dumps())
                Assert.Null(dumps.Worksheet("VIDEO - Run1").Row(2).FirstCellUsed());
        }
    }

    [Fact]
    public void DumpThatDoesNotParseLeavesItsTableEmpty()
    {
        using (Suite suite = new Suite())
        {
            // One clock value is not numeric, and the GDHS file has blank lines around its only
            // entry.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", CommandLineTests.Vbat)
                .File("VIDEO/dumps/clock_rpm.txt", "gcc_cpu_clk,1200\ngcc_gpu_clk,fast\n")
                .File("VIDEO/dumps/gdhs.txt", "\ngdsc_gpu,On\n\n");

            suite.Run("-dir", suite.Dir);

            using (XLWorkbook dumps = suite.Dumps())
            {
                // A single bad line leaves Clocks with just its header, losing the valid
                // gcc_cpu_clk line too. Blank lines in the GDHS file are skipped.
                Assert.Equal(1, dumps.Worksheet("Clocks").LastRowUsed().RowNumber());
                Assert.Equal("ON", dumps.Text("GDHS", "B2"));
            }
        }
    }

    [Fact]
    public void IntervalsIncludeTheirEndsAndMinusOneLeavesAnEndOpen()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,100,4\n1000,200,4\n2000,300,4\n");
            // a_id_head opens at the start and ends at 1000, giving mean 150. b_id_tail starts at
            // 2000 with an open end, giving 300. c_id_unresolved has no exit and gets no sheet.
            // Run1_main gives 250, so both bounds are inclusive.
            suite.UseCase("VIDEO/Run1", "Intervals\nID|Enter (ns)|Exit (ns)\na_id_head|-1|1000\nb_id_tail|2000|-1\nc_id_unresolved|0|\nRun1_main|1000|2000", "Metrics\nMetric ID|Value");

            suite.Run("-dir", suite.Dir);

            using (XLWorkbook dumps = suite.Dumps())
            {
                Assert.Equal(150, dumps.Number("VIDEO - Run1_a_id_head", "B2"));
                Assert.Equal(300, dumps.Number("VIDEO - Run1_b_id_tail", "B2"));
                Assert.Equal(250, dumps.Number("VIDEO - Run1", "B2"));
                Assert.DoesNotContain(dumps.Worksheets, w => w.Name.Contains("unresolved"));
            }
        }
    }

    [Fact]
    public void VirtualRailsAttachToTheLastIntervalOfTheRun()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", CommandLineTests.Vbat);
            // Run1_main comes first and x_id_sleep last, so virtual rails go to the '@sleep'
            // sheet.
            suite.UseCase("VIDEO/Run1", "Intervals\nID|Enter (ns)|Exit (ns)\nRun1_main|0|1000\nx_id_sleep|0|0",
                "Metrics\nMetric ID|Value\ncam_adjustment|1\ngpu_adjustments|2\ndisplay'|3\nfps|4\nbad'|n/a");

            // Both run sheets get the display' row, but only the sheet of the last interval
            // receives its value.
            string output = suite.Run("-dir", suite.Dir, "-template", suite.Template(CommandLineTests.RailsTemplate + "\ndisplay'", CommandLineTests.ScoreSheet));

            using (XLWorkbook book = suite.Output())
            {
                Assert.Equal(3, book.Number("VIDEO @sleep (1)", "C3"));
                Assert.True(book.Worksheet("VIDEO (1)").Cell("C3").IsEmpty());
            }
            Assert.Contains("WARNING: Missing data for power rail with ID='display'' for Sheet 'VIDEO (1)' at Row '3'", output);
            // cam_adjustment and gpu_adjustments are treated as virtual rails too, and they warn
            // because no template row exists for them. fps and bad' with value n/a raise no
            // warning.
            Assert.Contains("WARNING: Missing row for virtual rail with ID='cam_adjustment' for Sheet 'VIDEO @sleep (1)'", output);
            Assert.Contains("WARNING: Missing row for virtual rail with ID='gpu_adjustments' for Sheet 'VIDEO @sleep (1)'", output);
            Assert.DoesNotContain("ID='fps'", output);
            Assert.DoesNotContain("ID='bad''", output);
        }
    }

    [Fact]
    public void QuteMetricsMatchByNameAndIterationAndWholeNumbersCast()
    {
        using (Suite suite = new Suite())
        {
            // Only the JSON entry named VIDEO with iteration 2 matches a run (Run2, 5 mA), and
            // OTHER matches none.
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", CommandLineTests.Vbat).Rail("VIDEO/Run2/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,5,4\n")
                .File("metrics.json", "{\"TestCases\": [{\"Name\": \"VIDEO\", \"Iteration\": 2, \"State\": \"Sleep\", \"Metrics\": {\"Frame Rate\": 30}}," +
                    "{\"Name\": \"OTHER\", \"Iteration\": 1, \"State\": \"Awake\", \"Metrics\": {\"Frame Rate\": 15}}]}");

            suite.Run("-dir", suite.Dir, "-qute", "-template", suite.Template(CommandLineTests.QuteSheet, CommandLineTests.ScoreSheet));

            using (XLWorkbook output = suite.Output())
            {
                IXLWorksheet sheet = output.Worksheet("QUTE Dashboard");
                // Rows are sorted before comparing because this test does not fix the order of
                // runs in rows 18 and 19.
                string[] rows = new[] { 18, 19 }.Select(r => string.Join("|", sheet.Row(r).Cells(1, 9).Select(c => c.Value.ToString()))).OrderBy(r => r).ToArray();
                // Run1 has no entry, so only name, iteration and measured current appear. Run2's
                // state Sleep copies 5 into Sleep mA, and Frame Rate 30 shows as a whole number.
                Assert.Equal(new[] { "VIDEO|1||200|||||", "VIDEO|2|Sleep|5|5|||30|" }, rows);
            }
        }
    }
}
