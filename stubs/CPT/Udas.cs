// Stand-in for the UDAS power log part of the CPT post-processing library (not served by any
// registry here). A UDAS log folder holds params.scl, one channel name a line ("0:VBAT", the rail id
// before the colon), and "<id>.csv" per channel: a header "time_ns" then any of Current (mA),
// Voltage (V) and IdealCurrent (mA), one sample a row, in the invariant culture.
using Qualcomm.CPT.Core;
using Qualcomm.CPT.PostProcessing.Data.Engine.Results;
using Qualcomm.CPT.PostProcessing.Data.Time;
using Qualcomm.CPT.PostProcessing.Data.Waveforms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Qualcomm.CPT.PostProcessing.Data.Time
{
    /// <summary>A span of log time in nanoseconds, both ends included; -1 leaves an end open.</summary>
    public class Interval
    {
        public long NanoSecondsStart { get; set; }
        public long NanoSecondsEnd { get; set; }

        public Interval(long nanoSecondsStart, long nanoSecondsEnd)
        {
            NanoSecondsStart = nanoSecondsStart;
            NanoSecondsEnd = nanoSecondsEnd;
        }

        /// <summary>The whole log: both ends open (src passes true).</summary>
        public Interval(bool wholeLog) : this(-1, -1) { }
    }
}

namespace Qualcomm.CPT.PostProcessing.Data.Waveforms
{
    /// <summary>Derived is the power that a channel with both current and voltage yields.</summary>
    public enum WaveformType { Derived, Current, Voltage, IdealCurrent }
}

namespace Qualcomm.CPT.PostProcessing.Data.Engine.Results
{
    public class AggregateNumberData
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Avg { get; set; }
        /// <summary>Population standard deviation.</summary>
        public double StdDev { get; set; }
    }

    /// <summary>The statistics of one waveform over one interval; NaN where the interval holds no sample.</summary>
    public class IntervalAggregateNumberDataResult
    {
        public AggregateNumberData Data { get; private set; }

        internal IntervalAggregateNumberDataResult(IList<double> samples)
        {
            double avg = samples.Count == 0 ? double.NaN : samples.Average();
            Data = new AggregateNumberData
            {
                Min = samples.Count == 0 ? double.NaN : samples.Min(),
                Max = samples.Count == 0 ? double.NaN : samples.Max(),
                Avg = avg,
                StdDev = samples.Count == 0 ? double.NaN : Math.Sqrt(samples.Sum(s => (s - avg) * (s - avg)) / samples.Count)
            };
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Data.Logs.UDAS
{
    public class UdasLog
    {
        public List<UdasChannel> Channels { get; private set; }

        internal UdasLog(List<UdasChannel> channels)
        {
            Channels = channels;
        }
    }

    /// <summary>One power rail's samples.</summary>
    public class UdasChannel
    {
        private readonly long[] times;
        private readonly Dictionary<WaveformType, double[]> samples;

        /// <summary>The channel's name as params.scl gives it.</summary>
        public string Key { get; private set; }

        /// <summary>The waveforms the log holds, and Derived where it holds both Current and Voltage.</summary>
        public List<WaveformType> IncludedWaveformTypes { get; private set; }

        internal UdasChannel(string key, long[] times, Dictionary<WaveformType, double[]> samples)
        {
            Key = key;
            this.times = times;
            this.samples = samples;
            IncludedWaveformTypes = samples.Keys.ToList();
            if (samples.ContainsKey(WaveformType.Current) && samples.ContainsKey(WaveformType.Voltage))
                IncludedWaveformTypes.Insert(0, WaveformType.Derived);
        }

        /// <summary>
        /// Current, voltage and power over each interval. Power is current x voltage per sample (mW),
        /// as perSamplePower asks; the stand-in computes it no other way.
        /// </summary>
        public StatusResult ParsePowerWaveformIntervalsAggregateStats(Interval[] intervals, out IntervalAggregateNumberDataResult[] currentResults,
            out IntervalAggregateNumberDataResult[] voltageResults, out IntervalAggregateNumberDataResult[] powerResults, bool perSamplePower)
        {
            currentResults = voltageResults = powerResults = null;
            if (!IncludedWaveformTypes.Contains(WaveformType.Derived))
                return StatusResult.ErrorFormat("Channel '{0}' has no current and voltage to derive power from", Key);

            double[] current = samples[WaveformType.Current], voltage = samples[WaveformType.Voltage];
            currentResults = Aggregate(intervals, i => current[i]);
            voltageResults = Aggregate(intervals, i => voltage[i]);
            powerResults = Aggregate(intervals, i => current[i] * voltage[i]);
            return StatusResult.Success;
        }

        public StatusResult ParseSingleWaveformIntervalsAggregateStats(Interval[] intervals, WaveformType waveformType, out IntervalAggregateNumberDataResult[] results)
        {
            results = null;
            if (!samples.ContainsKey(waveformType))
                return StatusResult.ErrorFormat("Channel '{0}' has no {1} waveform", Key, waveformType);

            double[] values = samples[waveformType];
            results = Aggregate(intervals, i => values[i]);
            return StatusResult.Success;
        }

        private IntervalAggregateNumberDataResult[] Aggregate(Interval[] intervals, Func<int, double> sample)
        {
            return intervals.Select(interval => new IntervalAggregateNumberDataResult(Enumerable.Range(0, times.Length)
                .Where(i => (interval.NanoSecondsStart == -1 || times[i] >= interval.NanoSecondsStart) && (interval.NanoSecondsEnd == -1 || times[i] <= interval.NanoSecondsEnd))
                .Select(sample).ToList())).ToArray();
        }
    }
}

namespace Qualcomm.CPT.PostProcessing.Data.Logs.UDAS.Parsing
{
    public class UdasLogParser
    {
        private static readonly WaveformType[] SampledTypes = { WaveformType.Current, WaveformType.Voltage, WaveformType.IdealCurrent };

        public StatusResult ParseUdasLogFromDirectory(string directory, out UdasLog udasLog)
        {
            udasLog = null;
            string paramsPath = Path.Combine(directory, "params.scl");
            if (!File.Exists(paramsPath))
                return StatusResult.ErrorFormat("No params.scl in UDAS directory '{0}'", directory);

            List<UdasChannel> channels = new List<UdasChannel>();
            foreach (string name in File.ReadAllLines(paramsPath).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string csvPath = Path.Combine(directory, name.Split(':')[0] + ".csv");
                UdasChannel channel;
                StatusResult result = ParseChannel(name, csvPath, out channel);
                if (result.HasError)
                    return result;
                channels.Add(channel);
            }
            udasLog = new UdasLog(channels);
            return StatusResult.Success;
        }

        private static StatusResult ParseChannel(string name, string csvPath, out UdasChannel channel)
        {
            channel = null;
            if (!File.Exists(csvPath))
                return StatusResult.ErrorFormat("UDAS channel '{0}' has no file '{1}'", name, csvPath);

            string[] lines = File.ReadAllLines(csvPath).Where(l => l.Trim().Length > 0).ToArray();
            string[] header = lines.Length == 0 ? new string[0] : lines[0].Split(',').Select(h => h.Trim()).ToArray();
            WaveformType type = WaveformType.Derived;
            if (header.Length == 0 || header[0] != "time_ns" || header.Skip(1).Any(h => !Enum.TryParse(h, out type) || !SampledTypes.Contains(type)))
                return StatusResult.ErrorFormat("UDAS file '{0}' needs the header time_ns then Current, Voltage or IdealCurrent", csvPath);

            long[] times = new long[lines.Length - 1];
            double[][] columns = header.Skip(1).Select(h => new double[lines.Length - 1]).ToArray();
            for (int row = 1; row < lines.Length; row++)
            {
                string[] fields = lines[row].Split(',');
                bool parsed = fields.Length == header.Length && long.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out times[row - 1]);
                for (int column = 0; parsed && column < columns.Length; column++)
                    parsed = double.TryParse(fields[column + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out columns[column][row - 1]);
                if (!parsed)
                    return StatusResult.ErrorFormat("Unable to parse line {0} of UDAS file '{1}'", row + 1, csvPath);
            }

            channel = new UdasChannel(name, times, header.Skip(1).Select((h, i) => new { h, i })
                .ToDictionary(c => (WaveformType)Enum.Parse(typeof(WaveformType), c.h), c => columns[c.i]));
            return StatusResult.Success;
        }
    }
}
