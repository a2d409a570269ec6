using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Interop.Excel;

namespace Quavozo.Excel.Common
{
    /// <summary>
    /// A table written from a download thread while Excel's own thread uses the workbook: each
    /// call holds the table's lock.
    /// </summary>
    public class ConcurrentListObject
    {
        private readonly ListObject _listObject;

        /// <summary>
        /// A new table at the active cell, in a style that no other table of the sheet uses yet.
        /// </summary>
        public ConcurrentListObject(Worksheet sheet, string name)
            : this(sheet.ListObjects.Add(Source: sheet.Application.ActiveCell,
                TableStyleName: new ListObjectStyler(sheet).GetNextUnusedStyleOrRandom()))
        {
            _listObject.Name = name;
        }

        public ConcurrentListObject(ListObject listObject)
        {
            _listObject = listObject;
        }

        public string Summary
        {
            get { lock (_listObject) return _listObject.Summary; }
            set { lock (_listObject) _listObject.Summary = value; }
        }

        public bool AutoFilter
        {
            get { lock (_listObject) return _listObject.ShowAutoFilter; }
            set { lock (_listObject) _listObject.ShowAutoFilter = value; }
        }

        public Range Range
        {
            get { lock (_listObject) return _listObject.Range; }
        }

        public void Clear()
        {
            lock (_listObject) _listObject.Range.ClearContents();
        }

        /// <summary>
        /// The headers above one empty row.
        /// </summary>
        public void SetColumns(IReadOnlyList<string> headers) => Write(headers, new object[1, headers.Count]);

        public void Replace(IReadOnlyList<string> headers, object[,] rows, CancellationToken token)
        {
            lock (_listObject)
            {
                token.ThrowIfCancellationRequested();
                Write(headers, rows);
            }
        }

        public void Append(object[,] rows, CancellationToken token)
        {
            lock (_listObject)
            {
                token.ThrowIfCancellationRequested();
                var range = _listObject.Range;
                var rowCount = range.Rows.Count;
                range.get_Offset(rowCount, 0).get_Resize(rows.GetLength(0), rows.GetLength(1)).Value2 = rows;
                _listObject.Resize(range.get_Resize(rowCount + rows.GetLength(0), range.Columns.Count));
            }
        }

        private void Write(IReadOnlyList<string> headers, object[,] rows)
        {
            var values = new object[rows.GetLength(0) + 1, headers.Count];
            for (var column = 0; column < headers.Count; column++)
                values[0, column] = headers[column];
            Array.Copy(rows, 0, values, headers.Count, rows.Length);

            lock (_listObject)
            {
                _listObject.Range.ClearContents();
                var range = _listObject.Range.get_Resize(values.GetLength(0), values.GetLength(1));
                range.Value2 = values;
                _listObject.Resize(range);
            }
        }
    }

    /// <summary>
    /// Finds a table name that no table of the sheet uses yet.
    /// </summary>
    public class ListObjectNamer
    {
        private readonly Worksheet _sheet;

        public ListObjectNamer(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// The prefix itself if it is free, else the prefix followed by 2, 3, ...
        /// </summary>
        public string FindNewName(string prefix)
        {
            var used = new HashSet<string>();
            foreach (ListObject listObject in _sheet.ListObjects)
                used.Add(listObject.Name);

            var name = prefix;
            for (var i = 2; used.Contains(name); i++)
                name = prefix + i;
            return name;
        }
    }
}
