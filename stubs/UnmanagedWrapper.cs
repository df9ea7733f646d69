// Stand-in for the host's unit conversion (not the host's code): a small table of the physical
// quantities that HeaterConverter converts, by unit row, with a factor to SI for each unit column.
using System.Collections.Generic;

namespace AspenTech.AspenPlus.UnmanagedWrapper
{
    public static class HelperFuncs
    {
        /// <summary>Unit row => SI value of one unit of column 1, 2, …</summary>
        private static readonly Dictionary<int, double[]> factors = new Dictionary<int, double[]>
        {
            // Heat duty: W, kW, MW, Btu/hr, cal/sec, Gcal/hr
            { 1, new[] { 1.0, 1e3, 1e6, 0.29307107, 4.1868, 1.163e6 } },
            // Temperature difference: K, C, F, R
            { 2, new[] { 1.0, 1.0, 5.0 / 9.0, 5.0 / 9.0 } },
        };

        /// <summary>Converts value of unit row unitRow from unit column fromCol to unit column toCol.</summary>
        public static double ConvertValue(int unitRow, double value, int fromCol, int toCol)
        {
            double[] row = factors[unitRow];
            return value * row[fromCol - 1] / row[toCol - 1];
        }
    }
}
