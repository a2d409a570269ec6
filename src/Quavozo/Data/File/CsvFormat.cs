/*
 * Plain data types that describe a detected CSV layout: the separator, how many leading comment
 * lines to skip, and each column's name and value format.
 */
namespace Quavozo.Data.File
{
    public enum ValueFormat
    {
        Text = 0,
        Real = 1,
        Integer = 2,
        Date = 3,
        DateTime = 4,
    }

    public struct CsvColumn
    {
        public string Name;
        public ValueFormat Format;

	    public CsvColumn(string name, ValueFormat format)
	    {
	        this.Name = name;
            this.Format = format;
	    }
    }

    public class CsvFormat
    {
        /// <summary>
        /// Number of lines before the header row.
        /// </summary>
        public int CommentLines;
        public char Separator;
        public System.Collections.Generic.IReadOnlyList<CsvColumn> Columns;
    }
}
