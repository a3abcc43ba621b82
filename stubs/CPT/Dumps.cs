// Stand-in for the dump parsers of the CPT post-processing library (not served by any registry
// here). Clock, GDHS, PLL and score dumps hold one item a line, "name,value", blank lines skipped;
// metrics.json is read with Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Qualcomm.CPT.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Qualcomm.CPT.PostProcessing.Dump
{
    internal static class DumpLines
    {
        /// <summary>
        /// Parses the "name,value" lines; makeItem gives null for a value that does not parse, and the
        /// first line that does not parse gives an error naming it.
        /// </summary>
        internal static StatusResult Parse<T>(string text, Func<string, string, T> makeItem, out Dictionary<string, T> items) where T : class
        {
            items = new Dictionary<string, T>();
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string[] fields = line.Split(',').Select(f => f.Trim()).ToArray();
                T item = fields.Length == 2 ? makeItem(fields[0], fields[1]) : null;
                if (item == null)
                {
                    items = null;
                    return StatusResult.ErrorFormat("Unable to parse dump line '{0}'", line);
                }
                items[fields[0]] = item;
            }
            return StatusResult.Success;
        }

        internal static double? Number(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
        }

        /// <summary>"On" gives true, "Off" false, anything else null.</summary>
        internal static bool? OnOff(string value)
        {
            return value.Equals("on", StringComparison.OrdinalIgnoreCase) ? true
                : value.Equals("off", StringComparison.OrdinalIgnoreCase) ? false : (bool?)null;
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Dump.ClockFreq
{
    public class ClockDumpItem
    {
        public string Name { get; set; }
        public double Frequency { get; set; }
    }

    public static class ClockFrequencyDumpParser
    {
        public static StatusResult GetItems(string text, out Dictionary<string, ClockDumpItem> items)
        {
            return DumpLines.Parse(text, (name, value) => DumpLines.Number(value) == null ? null
                : new ClockDumpItem { Name = name, Frequency = DumpLines.Number(value).Value }, out items);
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Dump.GDHS
{
    public class GdhsDumpItem
    {
        public string Name { get; set; }
        public bool IsGdscStatePowerOn { get; set; }
    }

    public static class GdhsDumpParser
    {
        public static StatusResult GetItems(string text, out Dictionary<string, GdhsDumpItem> items)
        {
            return DumpLines.Parse(text, (name, value) => DumpLines.OnOff(value) == null ? null
                : new GdhsDumpItem { Name = name, IsGdscStatePowerOn = DumpLines.OnOff(value).Value }, out items);
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Dump.PLL
{
    public class PllDumpItem
    {
        public string Name { get; set; }
        public bool isStateOn { get; set; }
    }

    public static class PllDumpParser
    {
        public static StatusResult GetItems(string text, out Dictionary<string, PllDumpItem> items)
        {
            return DumpLines.Parse(text, (name, value) => DumpLines.OnOff(value) == null ? null
                : new PllDumpItem { Name = name, isStateOn = DumpLines.OnOff(value).Value }, out items);
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Dump.Scores
{
    /// <summary>One run's scores, by test name.</summary>
    public class ScoresDumpItem
    {
        public Dictionary<string, double> TestNameAndScore { get; set; }
    }

    public static class ScoresDumpParser
    {
        /// <summary>
        /// Reads one file "RunId.csv" per run from the Results folder, lines "test name,score", into a
        /// map from run id to that run's scores.
        /// </summary>
        public static StatusResult GetScores(string resultsDirectory, out Dictionary<string, ScoresDumpItem> scores)
        {
            scores = new Dictionary<string, ScoresDumpItem>();
            foreach (string file in Directory.GetFiles(resultsDirectory, "*.csv").OrderBy(f => f, StringComparer.Ordinal))
            {
                Dictionary<string, object> lines;
                StatusResult result = DumpLines.Parse(File.ReadAllText(file), (name, value) => (object)DumpLines.Number(value), out lines);
                if (result.HasError)
                    return StatusResult.ErrorFormat("Error parsing scores '{0}'.  {1}", file, result.ErrorMessage);
                scores[Path.GetFileNameWithoutExtension(file)] = new ScoresDumpItem { TestNameAndScore = lines.ToDictionary(l => l.Key, l => (double)l.Value) };
            }
            return StatusResult.Success;
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Dump.Metrics
{
    /// <summary>A test suite's metrics.json: the station fields and the metrics of each test case run.</summary>
    public class JsonMetricData
    {
        public string PlatformClass { get; set; }
        public string SerialNumber { get; set; }
        public string ECID { get; set; }
        public string PlannedConfig { get; set; }
        public bool? EngineeringExperiment { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string SoftwareID { get; set; }
        public string SoftwareProduct { get; set; }
        public string SessionNote { get; set; }
        public double? Voltage { get; set; }
        public double? AmbientTemp { get; set; }
        public double? TesterSamplingRate { get; set; }
        public string Author { get; set; }
        public string Date { get; set; }
        public string PowerUnits { get; set; }
        public List<JsonTestCaseMetrics> TestCases { get; set; }
    }

    public class JsonTestCaseMetrics
    {
        public string Name { get; set; }
        public int Iteration { get; set; }
        public string State { get; set; }
        /// <summary>JSON values, so that a whole number converts to double as readily as a fraction.</summary>
        public Dictionary<string, JToken> Metrics { get; set; }
    }

    public static class MetricDataParser
    {
        public static StatusResult GetItems(string json, out JsonMetricData metricData)
        {
            try
            {
                metricData = JsonConvert.DeserializeObject<JsonMetricData>(json);
            }
            catch (JsonException e)
            {
                metricData = null;
                return StatusResult.Error("Error parsing metrics.", e);
            }
            return StatusResult.Success;
        }
    }
}
