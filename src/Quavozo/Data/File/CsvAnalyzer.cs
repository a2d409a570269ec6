using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Quavozo.Data.File
{
    /// <summary>
    /// Used by CsvAnalyzer to report errors detecting the CSV format.
    /// </summary>
    public class CsvFormatException : Exception
    {
        public CsvFormatException(string message)
            : base(message)
        { }
    }

    public static class CsvAnalyzer
    {
        /// <summary>
        /// A header cell must not start with a digit.
        /// </summary>
        private static readonly Regex _colNameRegex = new Regex(@"^\D");
        private static readonly IEnumerable<char> _separators = new[] {',', '\t'};

        /// <summary>
        /// Read a CSV stream and detect the separator by counting the number of columns for each candidate
        /// separator.
        /// </summary>
        /// <param name="stream">The CSV file.</param>
        /// <returns></returns>
        public static CsvFormat DetectFormat(Stream stream)
        {
            // Each candidate rereads the stream from the start; on equal scores the first
            // separator in the list wins.
            var evaluation = _separators.Select(sep => EvaluateSeparator(stream, sep))
                .OrderByDescending(e => e.Score).First();

            if (evaluation.Score == SeparatorEvaluation.MinScore)
            {
                throw new CsvFormatException("Unable to determine the separator");
            }

            var csvFormat = new CsvFormat
            {
                Separator = evaluation.Separator,
                CommentLines = evaluation.SkippedLines
            };

            // The stream must be seekable; it is rewound after evaluation to read the header.
            stream.Position = 0;
            var reader = new StreamReader(stream);

            for (var ignoredLines = 0; ignoredLines < evaluation.SkippedLines; ignoredLines++)
            {
                reader.ReadLine();
            }

            // First line should be the header row.
            var headerTokens = SplitLine(reader.ReadLine(), evaluation.Separator);
            // Any token starting with a digit means the first non-skipped line is data, not a
            // header.
            if (headerTokens.Any(tok => !_colNameRegex.IsMatch(tok)))
                throw new CsvFormatException("Failed to detect header row");

            // Column formats are guessed from the first data row only; a row shorter than the
            // header throws IndexOutOfRangeException.
            var dataTokens = SplitLine(reader.ReadLine(), evaluation.Separator);
            
            var columns = new List<CsvColumn>(headerTokens.Length);
            for (var i = 0; i < headerTokens.Length; i++)
            columns.Add(
                new CsvColumn
                {
                    Name = headerTokens[i].Trim('"'),
                    Format = ValueAnalyzer.DetectFormat(dataTokens[i])
                });

            csvFormat.Columns = columns;
            return csvFormat;
        }

        // A separator is eligible if it results in the same number of columns at least for 4 lines
        private struct SeparatorEvaluation
        {
            public const int MinScore = 0;
            public const int MaxScore = 4;

            public int Score;
            public char Separator;
            public int SkippedLines;
            public int Columns;
        }

        private static SeparatorEvaluation EvaluateSeparator(Stream stream, char separator)
        {
            stream.Position = 0;
            var reader = new StreamReader(stream);

            var evaluation = new SeparatorEvaluation {Separator = separator, Score = SeparatorEvaluation.MinScore, SkippedLines = 0};

            // Look at the first N lines
            for (var i = 0; i < 50; i++)
            {
                var line = reader.ReadLine();
                if (line == null) // EOF
                    break;

                var columns = CountColumns(line, separator);
                // A line with one column or a different count restarts the run; the lines before
                // it are treated as comments.
                if (columns > 1 && columns == evaluation.Columns)
                {
                    evaluation.Score++;
                    // Stops once 5 consecutive lines agree on the column count.
                    if (evaluation.Score >= SeparatorEvaluation.MaxScore)
                        break;
                }
                else
                {
                    evaluation.Score = SeparatorEvaluation.MinScore;
                    evaluation.Columns = columns;
                    evaluation.SkippedLines = i;
                }
            }

            return evaluation;
        }

        private static int CountColumns(string line, char separator)
        {
            return SplitLine(line, separator).Length;
        }

        private static string[] SplitLine(string line, char separator)
        {
            // Empty fields are kept, so an empty value keeps the columns after it in place.
            return line.Split(new[] {separator}, StringSplitOptions.None);
        }
    }
}
