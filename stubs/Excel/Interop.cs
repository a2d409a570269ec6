// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): a workbook in memory with
// sheets, cells and tables, and only what the add-in calls. Whatever plays Excel makes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        /// <summary>
        /// Both properties are settable here. In Excel's object model, ActiveSheet and ActiveCell
        /// are read-only and change only through methods such as Activate or Select.
        /// </summary>
        public object ActiveSheet { get; set; }

        public Range ActiveCell { get; set; }
    }

    public class TableStyle
    {
        public string Name { get; set; }

        public bool ShowAsAvailableTableStyle { get; set; } = true;
    }

    public class Workbook
    {
        public Workbook(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        /// <summary>
        /// This stub offers only three styles. Excel's built-in table styles number in the dozens
        /// (Light, Medium and Dark families).
        /// </summary>
        public List<TableStyle> TableStyles { get; } = new[] {"TableStyleMedium2", "TableStyleMedium3", "TableStyleLight9"}
            .Select(x => new TableStyle {Name = x}).ToList();
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        public Worksheet(Workbook parent)
        {
            Parent = parent;
            ListObjects = new ListObjects(this);
        }

        /// <summary>
        /// The workbook.
        /// </summary>
        public object Parent { get; }

        public Application Application => ((Workbook) Parent).Application;

        public ListObjects ListObjects { get; }

        public Range Cells => new Range(this, 1, 1, 1048576, 16384);
    }

    /// <summary>
    /// A block of cells; its values are read and written as 1-based object[rows, columns].
    /// </summary>
    public class Range
    {
        private readonly int _rows;
        private readonly int _columns;

        internal Range(Worksheet worksheet, int row, int column, int rows, int columns)
        {
            Worksheet = worksheet;
            Row = row;
            Column = column;
            _rows = rows;
            _columns = columns;
        }

        public Worksheet Worksheet { get; }
        public int Row { get; }
        public int Column { get; }
        public int Count => _rows * _columns;
        public Range Rows => new Range(Worksheet, Row, Column, _rows, 1);
        public Range Columns => new Range(Worksheet, Row, Column, 1, _columns);

        public Range this[int row, int column] => new Range(Worksheet, Row + row - 1, Column + column - 1, 1, 1);

        public Range get_Resize(int rows, int columns) => new Range(Worksheet, Row, Column, rows, columns);

        public Range get_Offset(int rows, int columns) => new Range(Worksheet, Row + rows, Column + columns, _rows, _columns);

        /// <summary>
        /// The table that holds the range's first cell, if any.
        /// </summary>
        public ListObject ListObject => Worksheet.ListObjects.FirstOrDefault(x =>
            Row >= x.Range.Row && Row < x.Range.Row + x.Range._rows &&
            Column >= x.Range.Column && Column < x.Range.Column + x.Range._columns);

        public object Value2
        {
            // This getter always returns a 1-based object[,], even for a single cell. Excel
            // returns a plain scalar for one cell, and its setter also takes a scalar, which the
            // cast below would reject.
            get
            {
                var values = (object[,]) Array.CreateInstance(typeof(object), new[] {_rows, _columns}, new[] {1, 1});
                for (var row = 0; row < _rows; row++)
                for (var column = 0; column < _columns; column++)
                {
                    object value;
                    Worksheet.Values.TryGetValue(Tuple.Create(Row + row, Column + column), out value);
                    values[row + 1, column + 1] = value;
                }
                return values;
            }
            set
            {
                var values = (object[,]) value;
                for (var row = 0; row < _rows; row++)
                for (var column = 0; column < _columns; column++)
                    Worksheet.Values[Tuple.Create(Row + row, Column + column)] =
                        values.GetValue(values.GetLowerBound(0) + row, values.GetLowerBound(1) + column);
            }
        }

        public void ClearContents()
        {
            foreach (var cell in Worksheet.Values.Keys.Where(x =>
                x.Item1 >= Row && x.Item1 < Row + _rows && x.Item2 >= Column && x.Item2 < Column + _columns).ToList())
                Worksheet.Values.Remove(cell);
        }
    }

    public class ListObjects : IEnumerable<ListObject>
    {
        private readonly Worksheet _sheet;
        private readonly List<ListObject> _items = new List<ListObject>();

        internal ListObjects(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// A new table over the source range, its first row being the header.
        /// </summary>
        public ListObject Add(object Source = null, object TableStyleName = null)
        {
            var table = new ListObject(_sheet, (Range) Source)
            {
                Name = "Table" + (_items.Count + 1),
                TableStyle = TableStyleName ?? "TableStyleMedium2"
            };
            _items.Add(table);
            return table;
        }

        public IEnumerator<ListObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ListObject
    {
        private readonly Worksheet _sheet;
        private TableStyle _style;

        internal ListObject(Worksheet sheet, Range range)
        {
            _sheet = sheet;
            Range = range;
        }

        public string Name { get; set; }
        public string Summary { get; set; }
        public bool ShowAutoFilter { get; set; } = true;
        public Range Range { get; private set; }

        /// <summary>
        /// Reads as a TableStyle; takes a TableStyle or a style's name.
        /// </summary>
        public object TableStyle
        {
            get => _style;
            set => _style = value as TableStyle ?? ((Workbook) _sheet.Parent).TableStyles.Single(x => x.Name == (string) value);
        }

        public void Resize(Range range) => Range = range;
    }
}
