namespace WordDocumentGenerator.Library
{
    public abstract class ChartData
    {
        // The number of points in each series
        public abstract int Count { get; }
    }
}
