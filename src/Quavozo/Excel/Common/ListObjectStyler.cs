/*
 * Picks a table style for the worksheet's tables: the first style the workbook shows as available
 * that no table on the sheet uses yet, otherwise a random one of those styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace Quavozo.Excel.Common
{
    internal class ListObjectStyler
    {
        private static readonly Random _random = new Random();
        private readonly string[] _styles;
        private readonly Worksheet _sheet;


        public ListObjectStyler(Worksheet sheet)
        {
            _sheet = sheet;
            // The names are captured once, in workbook order, and that order decides which unused
            // style comes first.
            _styles = ((Workbook)sheet.Parent).TableStyles.Cast<TableStyle>()
                .Where(x=> x.ShowAsAvailableTableStyle)
                .Select(x=> x.Name)
                .ToArray();
        }

        public ListObjectStyler(Microsoft.Office.Tools.Excel.Worksheet sheet) : this(sheet.InnerObject)
        {
        }

        public string GetNextUnusedStyleOrRandom()
        {
            return GetNextUnused() ?? GetRandomStyle();
        }

        private string GetNextUnused()
        {
            return _styles.FirstOrDefault(style => !IsUsed(style));
        }

        private bool IsUsed(string style)
        {
            // Rereads the sheet's tables on every call, so tables added after construction count
            // as used.
            return GetUsedStyles().Any(x => x == style);
        }

        private IEnumerable<string> GetUsedStyles()
        {
            return _sheet.ListObjects.Cast<ListObject>().Select(x => (TableStyle)x.TableStyle).Select(x=>x.Name);
        }

        private string GetRandomStyle()
        {
            return _styles[_random.Next(_styles.Length)];
        }
    }
}
