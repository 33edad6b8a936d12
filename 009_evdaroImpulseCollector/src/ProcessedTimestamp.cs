/*
 * Row types in a subgroup's newest-first list: processed channel impulses, staged bibs, and
 * placeholders that mirror another subgroup's new entry. SpaceTimestamp adds no members of its
 * own.
 */
namespace evdaro.ImpulseCollector
{
    public abstract class Timestamp
    {
        public string Bib { get; set; } = null;
        public string Channel { get; set; }

        public evdaro.Competition.Time Time { get; set; }
    }

    public class ProcessedTimestamp : Timestamp
    {
        public string Line { get; set; }

        public Competition.Time DifferenceToPrevious { get; set; }
    }

    public class Stage : Timestamp
    {
        public string Line { get; set; }
    }

    public class PlaceholderTimestamp : Timestamp
    {
        public Competition.Time DifferenceToProcessed { get; set; }
    }

    public class SpaceTimestamp : Timestamp
    {

    }

}
