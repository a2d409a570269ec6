/*
 * Reports a time series CSV stream's comment lines, header and rows to an
 * ITimeSeriesReaderVisitor. Read first lets CsvAnalyzer detect the separator, comment count and
 * column formats. It then rewinds the stream and reads it again from the start, so the stream must
 * support Position and Length. The time comes from the first column, or from a date column and an
 * integer column together, and only Real and Integer columns after those become values. Rows that
 * fail to split or parse are reported as warnings with their line number, and reading continues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Quavozo.Data.File
{
    /// <summary>
    /// Receives various events when reading a time series CSV file.
    /// </summary>
    public interface ITimeSeriesReaderVisitor
    {
        /// <summary>
        /// Receives each line before the header row, unchanged and in file order.
        /// </summary>
        void VisitComment(string comment);

        /// <summary>
        /// Invoked when the header row is parsed.
        /// </summary>
        /// <param name="columns">Name of columns</param>
        void VisitHeader(IEnumerable<string> columns);

        /// <summary>
        /// Invoked for each row of data.
        /// </summary>
        /// <param name="time">The time of the row</param>
        /// <param name="values">All values (also known as events)</param>
        void VisitRow(DateTime time, IEnumerable<double> values);

        /// <summary>
        /// Invoked when a non-critical error was found.
        /// </summary>
        /// <param name="line">The line number of the error.</param>
        /// <param name="message">The message.</param>
        void VisitWarning(int line, string message);

        /// <summary>
        /// Receives a percentage of the stream consumed, from 0 to 100.
        /// </summary>
        void ReportProgress(double percent);
    }

    /// <summary>
    /// Reads a time series CSV file and reports its content to a visitor.
    /// </summary>
    public class TimeSeriesReader
    {
        private readonly Stream _stream;
        private readonly ITimeSeriesReaderVisitor _visitor;
        private StreamReader _reader;
        private CsvFormat _format;
        private int _colsForTime;
        /// <summary>
        /// Incremented before each read, including at end of file, so it is the one-based file line
        /// number of the last line read, counting comment and header lines.
        /// </summary>
        private int _lineNumber;
        /// <summary>
        /// Indexes of the Real and Integer columns after the time columns, in file order. The same
        /// list selects the header names and the row values, so the two stay aligned.
        /// </summary>
        private IList<int> _dataColumnIndexes;

        public static void Read(Stream stream, ITimeSeriesReaderVisitor visitor)
        {
            new TimeSeriesReader(stream, visitor).Read();
        }

        private TimeSeriesReader(Stream stream, ITimeSeriesReaderVisitor visitor)
        {
            _stream = stream;
            _visitor = visitor;
        }

        public void Read()
        {
            // Format detection reads from the stream itself, which is why ResetReader must follow
            // and rewind to position 0.
            DetectFormat();
            ResetReader();
            ReadComments();
            ReadHeaderRow();
            ReadDataRows();
        }

        private void DetectFormat()
        {
            _format = CsvAnalyzer.DetectFormat(_stream);

            // Column formats come from the first data row, via CsvAnalyzer. A Date column followed
            // by an Integer column is taken as a split date and time, so values start at index 2.
            var hasDateAndTime = _format.Columns[0].Format == ValueFormat.Date &&
                                 _format.Columns[1].Format == ValueFormat.Integer;
            _colsForTime = hasDateAndTime ? 2 : 1;

            _dataColumnIndexes = new List<int>();
            for (var i = _colsForTime; i < _format.Columns.Count; i++)
            {
                var format = _format.Columns[i].Format;
                // Text and Date columns after the time columns are dropped from both the header
                // and the rows.
                if (format == ValueFormat.Real || format == ValueFormat.Integer)
                    _dataColumnIndexes.Add(i);
            }
        }

        private void ResetReader()
        {
            _stream.Position = 0;
            _lineNumber = 0;
            _reader = new StreamReader(_stream);
        }

        private void ReadComments()
        {
            // CommentLines is the count of lines CsvAnalyzer skipped before the first run of lines
            // with equal column counts.
            for (var i = 0; i < _format.CommentLines; i++)
            {
                _visitor.VisitComment(ReadLine());
                ReportProgress();
            }
        }

        private void ReadHeaderRow()
        {
            // The header line is consumed, but its tokens are not used; the names come from the
            // detected format.
            ReadLine();
            _visitor.VisitHeader(GetColumnNames());
            ReportProgress();
        }

        private void ReadDataRows()
        {
            string line;
            while ((line = ReadLine()) != null)
            {
                try
                {
                    var tokens = Split(line);
                    var time = GetTime(tokens);
                    // Values are a lazy query, so a bad number throws only when the visitor
                    // enumerates them. If that happens inside VisitRow, it still lands in the
                    // catch below.
                    var values = GetValues(tokens);
                    _visitor.VisitRow(time, values);
                }
                catch (TimeSeriesParseException e)
                {
                    // Only TimeSeriesParseException becomes a warning; the NotSupportedException
                    // from GetTime ends Read at the first data row.
                    _visitor.VisitWarning(_lineNumber, e.Message);
                }
                ReportProgress();
            }
        }

        private void ReportProgress()
        {
            // Position is that of the underlying stream, which StreamReader reads ahead in
            // buffers, so the percentage rises in jumps rather than per line.
            _visitor.ReportProgress(100.0 * _stream.Position / _stream.Length);
        }

        private string ReadLine()
        {
            _lineNumber++;
            return _reader.ReadLine();
        }

        private string[] Split(string line)
        {
            var tokens = line.Split(new[] {_format.Separator}, StringSplitOptions.None);
            // Empty fields are kept, so a blank value fails only where it is parsed.
            if (tokens.Length != _format.Columns.Count)
                throw new TimeSeriesParseException(
                    $"Wrong number of column (expected: {_format.Columns.Count}, actual: {tokens.Length})");
            return tokens;
        }

        private IEnumerable<string> GetColumnNames()
        {
            return _dataColumnIndexes.Select(i => _format.Columns[i].Name);
        }

        private DateTime GetTime(IReadOnlyList<string> tokens)
        {
            // Tokens in MM/dd/yyyy and HHmm form are joined with a space, so a time token of 0930
            // gives 09:30 UTC on that date.
            if (_format.Columns[0].Format == ValueFormat.Date && _format.Columns[1].Format == ValueFormat.Integer)
                return ParseDateTime(tokens[0] + " " + tokens[1], "MM/dd/yyyy HHmm");

            if (_format.Columns[0].Format == ValueFormat.Integer)
            {
                var timestamp = ParseLong(tokens[0]);
                // Example: 1500000000000000000 exceeds 1e12 and becomes 15000000000000000 ticks,
                // which is the same instant as 1500000000 read as seconds.
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Values above 1e12 are nanoseconds, divided by 100 and added as ticks, otherwise
                // they are read as seconds since the Unix epoch.
                if (timestamp > 1e12)
                    return epoch.AddTicks(timestamp / 100);
                return epoch.AddSeconds(timestamp);
            }

            // Reached for any other first-column format, or for a Date column not followed by an
            // Integer column.
            throw new NotSupportedException("Unsupported time column format");
        }

        private IEnumerable<double> GetValues(IReadOnlyList<string> tokens)
        {
            return _dataColumnIndexes.Select(index => ParseDouble(tokens[index]));
        }

        private static long ParseLong(string input)
        {
            long result;
            if (!long.TryParse(input, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                throw new TimeSeriesParseException($"Can't parse value \"{input}\"");
            return result;
        }

        /// <summary>
        /// NumberStyles.Float allows a sign, a decimal point and an exponent, but no thousands
        /// separators; the invariant culture fixes the point as a '.'.
        /// </summary>
        private static double ParseDouble(string input)
        {
            double result;
            if (!double.TryParse(input, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                throw new TimeSeriesParseException($"Can't parse value \"{input}\"");
            return result;
        }

        /// <summary>
        /// AssumeUniversal with AdjustToUniversal yields a UTC DateTime, which matches the UTC
        /// epoch path in GetTime.
        /// </summary>
        private static DateTime ParseDateTime(string input, string format)
        {
            DateTime result;
            if (!DateTime.TryParseExact(input, format, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result))
                throw new TimeSeriesParseException(
                    $"Failed to parse date \"{input}\" (expected format: \"{format}\")");
            return result;
        }
    }

    public class TimeSeriesParseException : Exception
    {
        public TimeSeriesParseException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Helps detecting the format (text, int, float...) of the given text and, for example, detects the
    /// format of the time column (if present).
    /// </summary>
    public static class ValueAnalyzer
    {
        private struct FormatRegex
        {
            private readonly Regex _regex;
            public ValueFormat Format { get; }

            public FormatRegex(ValueFormat format, string regex)
            {
                Format = format;
                _regex = new Regex(regex, RegexOptions.Compiled);
            }

            public bool IsMatch(string input)
            {
                return _regex.IsMatch(input);
            }
        }

        /// <summary>
        /// Checked in order, and the first match wins. Input that matches none, including an empty
        /// field, falls back to Text, the enum default. Example: 42 is Integer, -.5 and 1.5e3 are
        /// Real, and 1e3 without a point is Text.
        /// </summary>
        private static readonly IEnumerable<FormatRegex> _regexes = new List<FormatRegex>
        {
            new FormatRegex(ValueFormat.Integer, @"^[+-]?\d+?$"),
            new FormatRegex(ValueFormat.Real, @"^[+-]?\d*\.\d+(?:[eE][+-]?\d+)?$"),
            new FormatRegex(ValueFormat.Date, @"^\d{2}/\d{2}/\d{4}?$"),
        };

        public static ValueFormat DetectFormat(string input)
        {
            return _regexes.Where(x => x.IsMatch(input)).
                Select(x => x.Format).FirstOrDefault();
        }
    }
}
