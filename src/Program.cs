/*
 * Entry point that times one call to DbBdDataParser.Run with the raw command-line arguments. On
 * error it logs a blank line, the result's text and example command lines; on success it logs the
 * elapsed time in seconds.
 */
using Qualcomm.CPT.Core;
using System;

namespace DB_BD_Data_Parser
{
    class Program
    {
        static void Main(string[] args)
        {
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            var result = DbBdDataParser.Run(args);
            if (result.HasError)
            {
                // The blank line separates the error text from earlier log output.
                Log.WriteLine("", null);
                Log.Error.WriteLine(result.ToString(), null);
                PrintUsage();
            }
            else
            {
                // The stopwatch is stopped only on success, the only path that reports timing.
                stopWatch.Stop();
                // Milliseconds are divided by 1000 and rounded to two places, so 12346 ms prints
                // as 12.35 seconds.
                Log.WriteLineFormat("\nExecution finished successfully in {0} seconds",
                    Math.Round(stopWatch.ElapsedMilliseconds / 1000d, 2));
            }
        }


        /// <summary>
        /// Prints an example command line for each way of running.
        /// </summary>
        private static void PrintUsage()
        {
            Log.WriteLine("Example Usage:", null);
            // The examples use the flags -dir, -template, -tcpath, -intervalsbreakdown and
            // -manual, and every example passes both -dir and -template.
            Log.WriteLine("\"DB BD Data Parser.exe\" -dir \"[TEST_SUITE_DIRECTORY_PATH]\" -template \"[EXCEL_TEMPLATE_FILE_PATH]\"", null);
            Log.WriteLine("For SINGLE USECASE: ", null);
            Log.WriteLine("\"DB BD Data Parser.exe\" -dir \"[TEST_SUITE_DIRECTORY_PATH]\" -template \"[EXCEL_TEMPLATE_FILE_PATH]\" -tcpath \"[TEST_CASE_RUN_PATH]\" ", null);
            Log.WriteLine("For report structures with Interval Breakdowns: ", null);
            Log.WriteLine("\"DB BD Data Parser.exe\" -dir \"[TEST_SUITE_DIRECTORY_PATH]\" -template \"[EXCEL_TEMPLATE_FILE_PATH]\" -intervalsbreakdown", null);
            Log.WriteLine("For Manual Breakdowns: ", null);
            Log.WriteLine("\"DB BD Data Parser.exe\" -dir \"[TEST_SUITE_DIRECTORY_PATH]\" -template \"[EXCEL_TEMPLATE_FILE_PATH]\" -manual", null);
        }
    }
}
