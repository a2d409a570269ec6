/*
 * The add-in that Excel loads: it records itself in Globals so that the ribbon's handler can reach
 * Excel, and supplies that ribbon.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Quavozo.Excel.TimeSeries
{
    /// <summary>
    /// The add-in that Excel loads.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        public ThisAddIn()
        {
            Globals.ThisAddIn = this;
        }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject() => new Ribbon();
    }

    internal static class Globals
    {
        public static ThisAddIn ThisAddIn { get; set; }
    }
}
