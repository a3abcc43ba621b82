using ClosedXML.Excel;
using DB_BD_Data_Parser;
using System;
using System.IO;
using System.Linq;
using Xunit;

// DbBdDataParser.Run keeps static state (its options and the TestData_N counter).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Lays out a test suite folder, runs the program on it as its command line does, and reads back
/// the workbooks it writes.
/// </summary>
sealed class Suite : IDisposable
{
    private readonly string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dbbd-" + Guid.NewGuid().ToString("N"));

    public string Dir { get { return Path("SUITE"); } }

    public string TemplatePath { get { return Path("template.xlsx"); } }

    public Suite()
    {
        Directory.CreateDirectory(Dir);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    /// <summary>A path under the folder that holds SUITE and the template.</summary>
    public string Path(string relative)
    {
        return System.IO.Path.Combine(root, relative);
    }

    /// <summary>Writes a file under SUITE.</summary>
    public Suite File(string relative, string text)
    {
        string path = System.IO.Path.Combine(Dir, relative);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
        System.IO.File.WriteAllText(path, text);
        return this;
    }

    /// <summary>Adds a channel "id:name" to the UDAS log folder under SUITE, with its csv text.</summary>
    public Suite Rail(string udasFolder, string name, string csv)
    {
        File(System.IO.Path.Combine(udasFolder, name.Split(':')[0] + ".csv"), csv);
        System.IO.File.AppendAllText(System.IO.Path.Combine(Dir, udasFolder, "params.scl"), name + "\n");
        return this;
    }

    /// <summary>
    /// Saves a workbook at the path given, one sheet per text: its name on the first line, then a line
    /// per row with the cells split by '|'.
    /// </summary>
    public string Workbook(string path, params string[] sheets)
    {
        using (XLWorkbook workbook = new XLWorkbook())
        {
            foreach (string[] lines in sheets.Select(s => s.Split('\n')))
            {
                IXLWorksheet sheet = workbook.Worksheets.Add(lines[0]);
                for (int row = 1; row < lines.Length; row++)
                {
                    string[] cells = lines[row].Split('|');
                    for (int column = 0; column < cells.Length; column++)
                        sheet.Cell(row, column + 1).Value = cells[column];
                }
            }
            workbook.SaveAs(path);
        }
        return path;
    }

    /// <summary>Saves the use case of the run folder under SUITE: its Intervals and Metrics sheets.</summary>
    public string UseCase(string run, string intervals, string metrics)
    {
        return Workbook(System.IO.Path.Combine(Dir, run, "video_li2.xlsx"), intervals, metrics);
    }

    /// <summary>Saves the template that "-template" is given.</summary>
    public string Template(params string[] sheets)
    {
        return Workbook(TemplatePath, sheets);
    }

    /// <summary>Runs the program's entry point with this command line and gives back what it printed.</summary>
    public string Run(params string[] args)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            typeof(DbBdDataParser).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public XLWorkbook Dumps()
    {
        return new XLWorkbook(System.IO.Path.Combine(Dir, "dumps.xlsx"));
    }

    /// <summary>The filled copy of the template.</summary>
    public XLWorkbook Output()
    {
        return new XLWorkbook(Directory.GetFiles(Dir, "template (Output) *.xlsx").Single());
    }
}

static class Cells
{
    public static string Text(this XLWorkbook book, string sheet, string cell)
    {
        return book.Worksheet(sheet).Cell(cell).CachedValue.ToString();
    }

    public static double Number(this XLWorkbook book, string sheet, string cell)
    {
        return book.Worksheet(sheet).Cell(cell).GetDouble();
    }
}
