/*
 * Bundles the data gathered for one test case: PLL, clock and GDHS dumps and benchmark scores in
 * string-keyed dictionaries, the PMU dump's file path, and power rail statistics grouped by run.
 * Every argument but the ID is optional and stays null when not passed, so readers must check
 * before use.
 */
using Qualcomm.CPT.PostProcessing.Dump.ClockFreq;
using Qualcomm.CPT.PostProcessing.Dump.GDHS;
using Qualcomm.CPT.PostProcessing.Dump.PLL;
using Qualcomm.CPT.PostProcessing.Dump.Scores;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DB_BD_Data_Parser
{
    public class TestCaseData
    {
        public string TestCaseId { get; set; }
        public Dictionary<string, PllDumpItem> PllDumpItems { get; set; }
        public Dictionary<string, ClockDumpItem> ClockDumpItems { get; set; }
        public Dictionary<string, GdhsDumpItem> GdhsDumpItems { get; set; }
        /// <summary>
        /// The PMU dump csv's path, unlike the other dumps, which are dictionaries keyed by name.
        /// </summary>
        public string PmuDumpItemPath { get; set; }
        public Dictionary<string, ScoresDumpItem> ScoresItemsMap { get; set; }
        /// <summary>
        /// The outer key selects a run; each inner dictionary holds that run's DbBdPowerRailItem
        /// values under string keys.
        /// </summary>
        public Dictionary<string, Dictionary<string, DbBdPowerRailItem>> RunToPowerRailItemsMap { get; set; }

        public TestCaseData(string testCaseId, Dictionary<string, PllDumpItem> pllDumpItems = null,
            Dictionary<string, ClockDumpItem> clockDumpItems = null, Dictionary<string, GdhsDumpItem> gdhsDumpItems = null,
          string pmuDumpItemPath = null, Dictionary<string, ScoresDumpItem> benchmarkScores = null,
            Dictionary<string, Dictionary<string, DbBdPowerRailItem>> runToPowerRailItemsMap = null)
        {
            TestCaseId = testCaseId;
            PllDumpItems = pllDumpItems;
            ClockDumpItems = clockDumpItems;
            GdhsDumpItems = gdhsDumpItems;
            PmuDumpItemPath = pmuDumpItemPath;
            // The benchmarkScores argument is stored as ScoresItemsMap, the one parameter whose
            // name differs from its property.
            ScoresItemsMap = benchmarkScores;
            RunToPowerRailItemsMap = runToPowerRailItemsMap;
        }
    }
}
