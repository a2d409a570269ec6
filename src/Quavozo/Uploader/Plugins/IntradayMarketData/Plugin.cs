/*
 * Imports comma-separated intraday price bars from a source into a time series named after the
 * source's file name. CanUpload accepts a source only when its first line is exactly the expected
 * quoted header. Upload checks that header again, declares five numeric columns, creates the
 * series, then parses each later row until the text ends or cancellation is requested. Rows that
 * fail the pattern are reported as warnings and skipped, and progress is reported after each row
 * that is added.
 */
using Quavozo.Uploader.Core;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Quavozo.Uploader.Plugins.IntradayMarketData
{
	public class Plugin : IPlugin
	{
		/// <summary>
		/// Compared with ordinal string equality, so any extra spaces, different quoting or
		/// different case rejects the source.
		/// </summary>
		private const string ExpectedHeader = @"""Date"",""Time"",""Open"",""High"",""Low"",""Close"",""Volume""";

		public string Name => "Intraday Market Data";

		/// <summary>
		/// Reads only the first line; disposing the reader also closes the opened stream.
		/// </summary>
		public bool CanUpload(ISource source)
		{
			using (var sr = new StreamReader(source.Open()))
			{
				var line = sr.ReadLine();
				return line == ExpectedHeader;
			}
		}

		public void Upload(ISource source, IUploader uploader, CancellationToken ct)
		{
			var stream = source.Open();

			using (var sr = new StreamReader(stream))
			{
				if (sr.ReadLine() != ExpectedHeader) throw new FormatException();

				int rowCount = 0;

				var seriesUploader = uploader.TimeSeries(Path.GetFileNameWithoutExtension(source.Name));

				var openColumn = seriesUploader.DoubleColumn("Open");
				var highColumn = seriesUploader.DoubleColumn("High");
				var lowColumn = seriesUploader.DoubleColumn("Low");
				var closeColumn = seriesUploader.DoubleColumn("Close");
				var volColumn = seriesUploader.DoubleColumn("Volume");

				// Every column must be declared before Create, and points are added only after it.
				seriesUploader.Create();

				while (!ct.IsCancellationRequested)
				{
					// Incremented before reading, so the first row after the header is reported as
					// row 1.
					++rowCount;
					var line = sr.ReadLine();

					if (line == null)
					{
						break;
					}

					var match = _rowRegex.Match(line);

					if (!match.Success)
					{
						uploader.ReportWarning(rowCount, "Line didn't match regular expression");
						continue;
					}

					// A time field such as "0930" yields 09:30, and seconds are always zero.
					var ts = new DateTime(
						int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture),
						int.Parse(match.Groups["month"].Value, CultureInfo.InvariantCulture),
						int.Parse(match.Groups["day"].Value, CultureInfo.InvariantCulture),
						int.Parse(match.Groups["hour"].Value, CultureInfo.InvariantCulture),
						int.Parse(match.Groups["minute"].Value, CultureInfo.InvariantCulture),
						0
						);

					openColumn.AddPoint(ts, double.Parse(match.Groups["open"].Value, CultureInfo.InvariantCulture));
					highColumn.AddPoint(ts, double.Parse(match.Groups["high"].Value, CultureInfo.InvariantCulture));
					lowColumn.AddPoint(ts, double.Parse(match.Groups["low"].Value, CultureInfo.InvariantCulture));
					closeColumn.AddPoint(ts, double.Parse(match.Groups["close"].Value, CultureInfo.InvariantCulture));
					volColumn.AddPoint(ts, long.Parse(match.Groups["volume"].Value, CultureInfo.InvariantCulture));

					// Computed from the stream's byte position against its total length.
					uploader.ReportProgress(100.0 * stream.Position / stream.Length);
				}
			}
		}

		/// <summary>
		/// Anchored pattern for month/day/four-digit-year rows with a separator-free HHMM time,
		/// unsigned decimal prices without exponents, and an integer volume; any extra field fails
		/// the match.
		/// </summary>
		private static readonly Regex _rowRegex = new Regex(@"^(?<month>\d\d)/(?<day>\d\d)/(?<year>\d{4}),(?<hour>\d\d)(?<minute>\d\d),(?<open>\d*\.?\d+),(?<high>\d*\.?\d+),(?<low>\d*\.?\d+),(?<close>\d*\.?\d+),(?<volume>\d+)$", RegexOptions.Compiled);
	}
}
