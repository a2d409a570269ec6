// Stand-in for the add-in runtime of Office (Microsoft.Office.Tools) and its ribbon interfaces
// (Microsoft.Office.Core). Whatever plays Excel calls OnStartup and OnShutdown.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The base of an add-in: Excel's application, and the events of the add-in's life.
    /// </summary>
    public abstract class AddInBase
    {
        public Interop.Excel.Application Application { get; private set; }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>
        /// Gives Excel the add-in's ribbon, if any.
        /// </summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        public IRibbonExtensibility OnStartup(Interop.Excel.Application application)
        {
            Application = application;
            Startup?.Invoke(this, EventArgs.Empty);
            return CreateRibbonExtensibilityObject();
        }

        public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
    }
}

namespace Microsoft.Office.Tools.Excel
{
    /// <summary>
    /// A sheet as the add-in runtime wraps it.
    /// </summary>
    public class Worksheet
    {
        public Worksheet(Interop.Excel.Worksheet innerObject)
        {
            InnerObject = innerObject;
        }

        public Interop.Excel.Worksheet InnerObject { get; }
    }
}

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Gives the ribbon's XML; Excel calls back the methods that its onAction attributes name.
    /// </summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }
}
