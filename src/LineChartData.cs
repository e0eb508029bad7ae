using System.Collections.Generic;
using System.Linq;

namespace WordDocumentGenerator.Library
{
    public class LineChartData : ChartData
    {
        // Column name to that column's values, in insertion order. The first entry holds the
        // category labels, each later entry one series' numbers as text.
        public Dictionary<string, List<string>> columnNameToSeries = new Dictionary<string, List<string>>();

        public override int Count => columnNameToSeries.Values.FirstOrDefault()?.Count ?? 0;
    }
}
