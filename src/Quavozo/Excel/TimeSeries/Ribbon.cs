using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Quavozo.Excel.TimeSeries.UI;

namespace Quavozo.Excel.TimeSeries
{
    /// <summary>
    /// The add-in's ribbon: one button on the Data tab.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        public string GetCustomUI(string RibbonID) =>
            @"<customUI xmlns=""http://schemas.microsoft.com/office/2009/07/customui"">
  <ribbon>
    <tabs>
      <tab idMso=""TabData"">
        <group id=""Quavozo"" label=""Quavozo"">
          <button id=""TimeSeries"" label=""Time Series"" size=""large"" imageMso=""TableInsert"" onAction=""OnTimeSeries"" />
        </group>
      </tab>
    </tabs>
  </ribbon>
</customUI>";

        /// <summary>
        /// Reopens the time-series table under the active cell, or inserts a new one there, and
        /// opens its window.
        /// </summary>
        public void OnTimeSeries(IRibbonControl control)
        {
            var application = Globals.ThisAddIn.Application;
            var listObject = application.ActiveCell.ListObject;
            var table = TimeSeriesObject.IsTimeSeries(listObject)
                ? new TimeSeriesObject(listObject)
                : new TimeSeriesObject((Worksheet) application.ActiveSheet);
            new TimeSeriesWindow(table).Show();
        }
    }
}
