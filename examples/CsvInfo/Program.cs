/*
 * Detects the file's separator, its count of comment lines and each column's format, then passes
 * the same stream to TimeSeriesReader with a visitor that prints every comment, header, row and
 * warning. The visitor also records the times of the first and last rows it sees. Those two times
 * form the interval given to Samplings.GetMostAppropriate, and the chosen sampling is printed with
 * the number of slices it cuts that interval into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavozo.Data.File;
using Quavozo.Data.Sampling;
using Quavozo.TimeSeries;

namespace CsvInfo
{
    /// <summary>
    /// Prints the format of a time-series CSV file, its content and the sampling that fits it.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            // Any other argument count prints the usage and exits with 2; every other return in
            // Main gives 0.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: CsvInfo.exe <file.csv>");
                return 2;
            }

            using (var stream = File.OpenRead(args[0]))
            {
                var format = CsvAnalyzer.DetectFormat(stream);
                // A tab separator prints as the word "tab", and any other separator prints quoted.
                Console.WriteLine($"Separator: {(format.Separator == '\t' ? "tab" : "'" + format.Separator + "'")}, comment lines: {format.CommentLines}");
                foreach (var column in format.Columns)
                    Console.WriteLine($"Column {column.Name}: {column.Format}");

                var printer = new Printer();
                TimeSeriesReader.Read(stream, printer);

                // First is set by the first visited row, so null here means no row was read and no
                // sampling is looked for; Last is set on that same call.
                if (printer.First == null)
                    return 0;
                // Last is the time of the last row visited, which is the latest time only if the
                // rows are in time order.
                var interval = new QdbFilteredTimeInterval(printer.First.Value, printer.Last.Value);
                var sampling = Samplings.GetMostAppropriate(interval);
                Console.WriteLine(sampling == null
                    ? "Sampling: none fits"
                    : $"Sampling: {sampling}, {sampling.GetIntervals(interval).Count()} slices");
            }
            return 0;
        }

        private class Printer : ITimeSeriesReaderVisitor
        {
            public DateTime? First;
            public DateTime? Last;

            public void VisitComment(string comment) => Console.WriteLine($"Comment: {comment}");

            public void VisitHeader(IEnumerable<string> columns) => Console.WriteLine($"Header: {string.Join(", ", columns)}");

            public void VisitRow(DateTime time, IEnumerable<double> values)
            {
                // The ?? keeps the time of the first row and ignores later ones.
                First = First ?? time;
                Last = time;
                Console.WriteLine($"Row: {time:yyyy-MM-dd HH:mm:ss} {string.Join(" ", values)}");
            }

            public void VisitWarning(int line, string message) => Console.WriteLine($"Warning line {line}: {message}");

            /// <summary>
            /// Progress is ignored because every row is already printed.
            /// </summary>
            public void ReportProgress(double percent)
            {
            }
        }
    }
}
