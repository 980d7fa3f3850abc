/*
 * Holds user settings and a filter over companies, states and a date range. Setting keeps a
 * default TAX and validity period next to the file options. Its taxType and fractionType arrays
 * list the enum names in enum order, so an index into them matches the enum's number.
 */
namespace tsAccounting
{
    internal class Setting
    {
        internal readonly string[] taxType = new string[] { "EXT", "INC", "EXE" };
        internal readonly string[] fractionType = new string[] { "ROUND", "DOWN", "UP" };
        internal bool autoRead;
        internal bool autoWrite;
        internal string fileName;
        internal TAX tax;
        internal string validityPeriod;

        internal int autoDateUpdate;
        internal int autoStateUpdate;
        internal Envelope envelope;
        internal DigitalSeal digitalSeal;
        internal Encription encription;
    }
    internal class Envelope
    {
    }
    internal class DigitalSeal
    {
    }
    internal class Encription
    {
    }
    internal class AggregateFilter
    {
        internal bool[] company;
        internal bool[] state = new bool[] { true, true, true, true };
        internal bool allTerm;
        internal System.DateTime start;
        internal System.DateTime end;
        internal bool check1;
        internal bool check2;
        /// <summary>
        /// Starts with every company and all four states selected, one company flag per index. A
        /// count of zero gives an empty array and a negative count throws.
        /// </summary>
        public AggregateFilter(int companys)
        {
            company = new bool[companys];
            for (int i = 0; i < companys; i++)
            {
                company[i] = true;
            }

        }

    }

}
