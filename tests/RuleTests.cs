using ClosedXML.Excel;
using System.Linq;
using Xunit;

/// <summary>The rules that the jobs rest on, through the program's entry point.</summary>
public class RuleTests
{
    [Fact]
    public void RailStatisticsArePerSampleOverTheRun()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", "time_ns,Current,Voltage,IdealCurrent\n0,100,4,99\n1000,300,2,301\n")
                .Rail("VIDEO/Run1/UDAS", "1:VREF", "time_ns,Voltage\n0,1.5\n1000,1.5\n");

            suite.Run("-dir", suite.Dir);

            using (XLWorkbook dumps = suite.Dumps())
            {
                IXLRow vbat = dumps.Worksheet("VIDEO - Run1").Row(2);
                // Avg, Min, Max and population Std Dev of I, V, P (I x V per sample) and DMM.
                Assert.Equal(new double[] { 200, 3, 500, 200, 100, 2, 400, 99, 300, 4, 600, 301, 100, 1, 100, 101 },
                    vbat.Cells(2, 17).Select(c => c.GetDouble()));
                IXLRow vref = dumps.Worksheet("VIDEO - Run1").Row(3);
                Assert.Equal("1:VREF", vref.Cell(1).GetText());
                Assert.Equal(1.5, vref.Cell(3).GetDouble());
                Assert.True(vref.Cell(2).IsEmpty() && vref.Cell(4).IsEmpty());
            }
        }
    }

    [Fact]
    public void CompositeRowsSumAndNearZeroReadingsClamp()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "3:CX", "time_ns,Current,Voltage\n0,50,0.8\n")
                .Rail("VIDEO/Run1/UDAS", "4:MX", "time_ns,Current,Voltage\n0,30,1.0\n")
                .Rail("VIDEO/Run1/UDAS", "5:NEAR", "time_ns,Current,Voltage\n0,-0.3,1.8\n")
                .Rail("VIDEO/Run1/UDAS", "6:NEG", "time_ns,Current,Voltage\n0,-2,1\n")
                .Rail("VIDEO/Run1/UDAS", "7:UNUSED", "time_ns,Current,Voltage\n0,1,1\n");
            string template = suite.Template("Template\nChannel|V (Volts)|I (mA)|Power (mW)\n3_4\n5\n6\n9\n3_8", JobTests.ScoreSheet);

            string output = suite.Run("-dir", suite.Dir, "-template", template);

            using (XLWorkbook book = suite.Output())
            {
                IXLWorksheet sheet = book.Worksheet("VIDEO (1)");
                // 3_4: current and power summed, voltage averaged.
                Assert.Equal(new[] { 0.9, 80, 70 }, sheet.Row(2).Cells(2, 4).Select(c => c.GetDouble()));
                // -0.3 mA lies in [-0.5, 0]: current and power become 0.
                Assert.Equal(new[] { 1.8, 0, 0 }, sheet.Row(3).Cells(2, 4).Select(c => c.GetDouble()));
                Assert.Equal(new double[] { 1, -2, -2 }, sheet.Row(4).Cells(2, 4).Select(c => c.GetDouble()));
                Assert.Equal(XLColor.FromColor(System.Drawing.Color.Orange), sheet.Cell("C4").Style.Fill.BackgroundColor);
                Assert.Equal(XLFillPatternValues.None, sheet.Cell("B4").Style.Fill.PatternType);
                Assert.Equal(new[] { 0.8, 50, 40 }, sheet.Row(6).Cells(2, 4).Select(c => c.GetDouble()));
            }
            Assert.Contains("WARNING: Missing data for power rail with ID='9' for Sheet 'VIDEO (1)' at Row '5'", output);
            Assert.Contains("WARNING: Missing data for power rail with ID='8' for Sheet 'VIDEO (1)' at Row '6'", output);
            Assert.Contains("WARNING: Missing row for power rail with ID='7' for Sheet 'VIDEO (1)'", output);
        }
    }

    [Fact]
    public void TemplateSheetsAreFoundByNameOrClonedFromTemplate()
    {
        using (Suite suite = new Suite())
        {
            foreach (string run in new[] { "VIDEO/Run1", "VIDEO/Run2_cold", "VIDEO/Baseline", "A_TEST_NAME_OF_27_CHARACTERS/Run1" })
                suite.Rail(run + "/UDAS", "0:VBAT", JobTests.Vbat);
            string template = suite.Template(JobTests.RailsTemplate, "video (1)\nkept\nChannel|V (Volts)|I (mA)|Power (mW)\n0", JobTests.ScoreSheet);

            string output = suite.Run("-dir", suite.Dir, "-template", template);

            using (XLWorkbook book = suite.Output())
            {
                Assert.Equal(new[] { "Template", "video (1)", "Score", "VIDEO (2)" }, book.Worksheets.Select(w => w.Name));
                Assert.Equal("kept", book.Text("video (1)", "A1"));
                Assert.Equal(200, book.Number("video (1)", "C3"));
                Assert.Equal(200, book.Number("VIDEO (2)", "C2"));
            }
            Assert.Contains("ERROR: Error populating Power Rails Template For tab 'A_TEST_NAME_OF_27_CHARACTERS (1)'.  Ensure that the test case name is less than 26 characters long.", output);
        }
    }

    [Fact]
    public void UdasFileThatDoesNotParseLeavesTheRunWithoutRails()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", "time_ns,Current,Voltage\n0,100,4\n1000,abc,4\n");

            string output = suite.Run("-dir", suite.Dir);

            Assert.Contains("ERROR: Unable to parse line 3 of UDAS file '" + System.IO.Path.Combine(suite.Dir, "VIDEO", "Run1", "UDAS", "0.csv") + "'", output);
            using (XLWorkbook dumps = suite.Dumps())
                Assert.Null(dumps.Worksheet("VIDEO - Run1").Row(2).FirstCellUsed());
        }
    }
}
