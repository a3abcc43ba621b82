/*
 * Holds one power rail's current, voltage, power and DMM statistics (average, minimum, maximum,
 * standard deviation), each NaN until set, plus an ID taken from the rail name.
 */
namespace DB_BD_Data_Parser
{
    public class DbBdPowerRailItem
    {
        public string ID;
        public string Name;
        public double AvgI = double.NaN, MinI = double.NaN, MaxI = double.NaN, StdDevI = double.NaN;
        public double AvgV = double.NaN, MinV = double.NaN, MaxV = double.NaN, StdDevV = double.NaN;
        public double AvgP = double.NaN, MinP = double.NaN, MaxP = double.NaN, StdDevP = double.NaN;
        public double AvgDmm = double.NaN, MinDmm = double.NaN, MaxDmm = double.NaN, StdDevDmm = double.NaN;
       public  DbBdPowerRailItem(string name)
        {
            Name = name;
            // The ID is the text before the first colon, so "VDD_CX:core" gives "VDD_CX"; a name
            // with no colon becomes the ID unchanged, and a null name throws here.
            if (name.Contains(":"))
                ID = name.Substring(0, name.IndexOf(":"));
            else
                ID = name;
        }
    }
}
