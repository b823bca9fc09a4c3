// The start: does the pendant host's part. It registers a few control panels on a site, installs the browser on
// it and shows it.
namespace Example
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Views;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

    /// <summary>
    /// Application.Run keeps the message loop going until the browser form closes, and then Main
    /// returns.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The icon is read once from the program's folder and shared by every registered panel.
        /// </summary>
        private static readonly Image _image = new TpsResourceManager().GetImage("tpu-controlPanel16.png");

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            TafSite site = new TafSite();
            // The fourth argument keeps a panel usable in system failure, and the tests expect the
            // list to keep this order of adding.
            site.ControlPanels.Add(Panel("Safety", "Configures the safety settings", "TpsControlPanelPosSafeCtrl", false, true));
            site.ControlPanels.Add(Panel("Configuration", "Configures the system parameters", "TpsControlPanelSysParam", true, true));
            site.ControlPanels.Add(Panel("Diagnostics", "System diagnostics", "TpsControlPanelSysDiag", true, true));
            site.ControlPanels.Add(Panel("Regional Settings", "Sets the language, date and time", "TpsControlPanelRegionalSettings", false, true));
            // Setting ShowInCPListView to false keeps this panel registered but leaves it out of
            // the browser's list.
            site.ControlPanels.Add(Panel("Touch Screen", "Calibrates the touch screen", "TpsControlPanelTouchScreen", false, false));

            TpsViewControlPanelBrowser browser = new TpsViewControlPanelBrowser();
            // The tests also install before the form shows; the init data, here null, is what each
            // panel that the browser opens receives in its own Install.
            browser.Install(site, null);
            Application.Run(browser);
        }

        /// <summary>
        /// For example, the name TpsControlPanelSysParam gives the assembly
        /// TpsControlPanelSysParam.dll, loaded from the program's folder, and the type
        /// DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysParam.
        /// </summary>
        private static TacControlPanelInfo Panel(string description, string comment, string name, bool enabledInSysFail, bool showInCPListView)
        {
            TacControlPanelInfo info = new TacControlPanelInfo();
            info.ItemDescription = description;
            info.Comment = comment;
            info.AssemblyName = name + ".dll";
            info.ControlType = "DRAVEVIO.Robotics.Tps.ControlPanel." + name;
            info.ItemImage = _image;
            info.EnabledInSysFail = enabledInSysFail;
            info.ShowInCPListView = showInCPListView;
            return info;
        }
    }
}
