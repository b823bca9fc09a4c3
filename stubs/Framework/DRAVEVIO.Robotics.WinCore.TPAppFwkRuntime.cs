// Stand-in for the pendant framework's runtime: the site that the host hands to a view, holding the registered
// control panels, and the loading of a panel's assembly from the program's folder.
namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
    using System;
    using System.IO;
    using System.Reflection;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

    public static class TafAssembly
    {
        public static Assembly Load(string assemblyName)
        {
            return Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName));
        }
    }

    public class TafSite : ITafSite, ITafTPAppControlInfoSite
    {
        public TacControlPanelInfos ControlPanels { get; } = new TacControlPanelInfos();

        public void GetControlPanelTypes(out TacControlPanelInfos controlPanelInfos)
        {
            controlPanelInfos = ControlPanels;
        }
    }
}
