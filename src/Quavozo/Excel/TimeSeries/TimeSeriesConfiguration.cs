/*
 * Describes what a time-series table shows and round-trips it through seven newline-separated
 * lines: the header, begin, end, sampling name, layout, then the tab-joined series and columns.
 * Deserialize reads the lines by position and skips the header line. It resolves the sampling by
 * name through Samplings.Get and parses the layout by its enum name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Quavozo.Data.Sampling;

namespace Quavozo.Excel.TimeSeries
{
    public enum Layout
    {
        ColumnsForEachSeries,
        LinesForEachSeries,
    }

    /// <summary>
    /// What a time-series table shows; the table's Summary keeps it serialized.
    /// </summary>
    public class TimeSeriesConfiguration
    {
        /// <summary>
        /// Written as the first line so that a table's Summary can be recognised as a
        /// configuration.
        /// </summary>
        public const string Header = "Quavozo.TimeSeries.Configuration";

        public DateTime? Begin { get; set; }
        public DateTime? End { get; set; }
        public ISamplingStrategy Sampling { get; set; }
        public IReadOnlyList<string> Series { get; set; } = new string[0];
        public IReadOnlyList<string> Columns { get; set; } = new string[0];
        public Layout Layout { get; set; }

        /// <summary>
        /// The header, then a line for each value; names are separated by tabs, and the sampling
        /// is kept by its name.
        /// </summary>
        public string Serialize() => string.Join("\n", Header,
            Begin?.ToString("o", CultureInfo.InvariantCulture), End?.ToString("o", CultureInfo.InvariantCulture),
            Sampling?.ToString(), Layout, string.Join("\t", Series), string.Join("\t", Columns));

        public static TimeSeriesConfiguration Deserialize(string text)
        {
            // The text needs at least seven lines; with fewer, indexing throws
            // IndexOutOfRangeException.
            var lines = text.Split('\n');
            return new TimeSeriesConfiguration
            {
                Begin = ParseDate(lines[1]),
                End = ParseDate(lines[2]),
                Sampling = Samplings.Get(lines[3]),
                Layout = (Layout) Enum.Parse(typeof(Layout), lines[4]),
                Series = lines[5].Split(new[] {'\t'}, StringSplitOptions.RemoveEmptyEntries),
                Columns = lines[6].Split(new[] {'\t'}, StringSplitOptions.RemoveEmptyEntries),
            };
        }

        /// <summary>
        /// A null date serializes as an empty line because string.Join writes null as empty, so an
        /// empty line reads back as null. The "o" format with RoundtripKind preserves the date's
        /// Kind.
        /// </summary>
        private static DateTime? ParseDate(string text) => text == ""
            ? (DateTime?) null
            : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }
}
