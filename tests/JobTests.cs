using ClosedXML.Excel;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>One test per job of the command line, each through the program's entry point.</summary>
public class JobTests
{
    internal const string RailsTemplate = "Template\nChannel|V (Volts)|I (mA)|Power (mW)\n0";
    internal const string ScoreSheet = "Score\nRaw Results|Run1|Run2|Run3";
    internal const string Vbat = "time_ns,Current,Voltage\n0,100,4\n1000,300,4\n";

    [Fact]
    public void Job01_WrongCommandLinePrintsUsage()
    {
        using (Suite suite = new Suite())
        {
            foreach (string[] args in new[] { new string[0], new[] { "-dir", suite.Dir, "-template" } })
            {
                string output = suite.Run(args);
                int usage = output.IndexOf("Test Suite Directory Path following the '-dir' flag");
                Assert.True(usage >= 0 && output.IndexOf("Example Usage:") > usage, output);
            }

            string missing = suite.Run("-dir", suite.Dir, "-tcpath", Path.Combine(suite.Dir, "VIDEO", "Run1"));
            Assert.Contains("The provided testcase paths " + Path.Combine(suite.Dir, "VIDEO", "Run1") + " does not exist.", missing);
            Assert.DoesNotContain("Execution finished successfully", missing);
        }
    }

    [Fact]
    public void Job02_WholeSuiteWithoutTemplateWritesDumpsWorkbook()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat).Rail("VIDEO/Run2_cold/UDAS", "0:VBAT", Vbat);

            string output = suite.Run("-dir", suite.Dir);

            Assert.Contains("WARNING: No template file provided, will only output to generic excel file", output);
            Assert.Contains("Execution finished successfully in", output);
            using (XLWorkbook dumps = suite.Dumps())
            {
                Assert.Equal(new[] { "Summary", "Clocks", "GDHS", "PLL", "VIDEO - Run1", "VIDEO - Run2" }, dumps.Worksheets.Select(w => w.Name));
                Assert.Equal("0:VBAT", dumps.Text("VIDEO - Run1", "A2"));
                Assert.Equal(200, dumps.Number("VIDEO - Run1", "B2"));
                Assert.Equal(4, dumps.Number("VIDEO - Run1", "C2"));
                Assert.Equal(800, dumps.Number("VIDEO - Run1", "D2"));
            }
        }
    }

    [Fact]
    public void Job04_TemplateGetsPowerRailSheetPerRun()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat);

            suite.Run("-dir", suite.Dir, "-template", suite.Template(RailsTemplate, ScoreSheet));

            using (XLWorkbook output = suite.Output())
            {
                Assert.Equal(new[] { "Template", "Score", "VIDEO (1)" }, output.Worksheets.Select(w => w.Name));
                Assert.Equal(4, output.Number("VIDEO (1)", "B2"));
                Assert.Equal(200, output.Number("VIDEO (1)", "C2"));
                Assert.Equal(800, output.Number("VIDEO (1)", "D2"));
            }
        }
    }

    [Fact]
    public void Job13_SavedOutputGoesThroughExcelAndRunEndsCleanly()
    {
        using (Suite suite = new Suite())
        {
            suite.Rail("VIDEO/Run1/UDAS", "0:VBAT", Vbat);

            string output = suite.Run("-dir", suite.Dir, "-template", suite.Template(ScoreSheet));

            Assert.Contains("Saving populated template to '" + suite.Dir, output);
            Assert.Contains("Execution finished successfully in", output);
            Assert.DoesNotContain("ERROR", output);
            suite.Output().Dispose();
        }
    }
}
