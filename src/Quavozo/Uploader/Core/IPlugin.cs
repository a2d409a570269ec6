using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Quavozo.Uploader.Core
{
    /// <summary>
    /// Uploads the files of one kind.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }

        bool CanUpload(ISource source);

        void Upload(ISource source, IUploader uploader, CancellationToken ct);
    }

    /// <summary>
    /// What a plugin reads: each Open gives a new seekable stream from the start.
    /// </summary>
    public interface ISource
    {
        string Name { get; }

        Stream Open();
    }

    /// <summary>
    /// Takes a plugin's series, warnings and progress.
    /// </summary>
    public interface IUploader
    {
        SeriesUploader TimeSeries(string name);

        void ReportWarning(int line, string message);

        /// <summary>
        /// Percent of the source uploaded, 0 to 100.
        /// </summary>
        void ReportProgress(double percent);
    }

    /// <summary>
    /// The plugins that the scheduler tries, in order.
    /// </summary>
    public class PluginRegistry : List<IPlugin>
    {
    }

    public class FileSource : ISource
    {
        private readonly string _path;

        public FileSource(string path)
        {
            _path = path;
        }

        public string Name => _path;

        public Stream Open() => File.OpenRead(_path);
    }

    /// <summary>
    /// One series in qdb: its columns are declared, then Create makes it, then points are added.
    /// </summary>
    public class SeriesUploader
    {
        private readonly QdbTimeSeries _series;
        private readonly List<string> _columns = new List<string>();
        private readonly Action _pointAdded;

        internal SeriesUploader(QdbTimeSeries series, Action pointAdded)
        {
            _series = series;
            _pointAdded = pointAdded;
        }

        public DoubleColumnUploader DoubleColumn(string name)
        {
            _columns.Add(name);
            return new DoubleColumnUploader(this, name);
        }

        public void Create() => _series.Create(_columns);

        internal void AddPoint(string column, DateTime time, double value)
        {
            _series.Insert(column, time, value);
            _pointAdded();
        }
    }

    public class DoubleColumnUploader
    {
        private readonly SeriesUploader _series;
        private readonly string _name;

        internal DoubleColumnUploader(SeriesUploader series, string name)
        {
            _series = series;
            _name = name;
        }

        public void AddPoint(DateTime time, double value) => _series.AddPoint(_name, time, value);
    }
}
