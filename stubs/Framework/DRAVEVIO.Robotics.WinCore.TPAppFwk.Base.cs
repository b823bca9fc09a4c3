// Stand-in for the pendant framework's application types: the setup interface, the registration metadata
// of a view and the control panel infos that a site hands out.
namespace DRAVEVIO.Robotics.WinCore.TPAppFwk.Base
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public interface ITacSetup
    {
        bool Install(object tafSite, object initData);

        void Uninstall();
    }

    public enum TacStartPanelItemTag { ControlPanel };

    public enum TacContainerType { StartPanel };

    [AttributeUsage(AttributeTargets.Class)]
    public class TacStartPanelInfoAttribute : Attribute
    {
        public TacStartPanelInfoAttribute(string textId, string assemblyName, string controlType)
        {
        }

        public string ImagePath { get; set; }

        public TacStartPanelItemTag ItemTag { get; set; }

        public bool EnabledInSysFail { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TacAttribute : Attribute
    {
        public TacAttribute(TacContainerType containerType, string textId, string imagePath)
        {
        }
    }

    public interface ITafTPAppControlInfoSite
    {
        void GetControlPanelTypes(out TacControlPanelInfos controlPanelInfos);
    }

    public class TacControlPanelInfo
    {
        public string ItemDescription { get; set; }

        public string Comment { get; set; }

        public string AssemblyName { get; set; }

        public string ControlType { get; set; }

        public Image ItemImage { get; set; }

        public bool ShowInCPListView { get; set; }

        public bool EnabledInSysFail { get; set; }
    }

    public class TacControlPanelInfos : List<TacControlPanelInfo>
    {
    }

    public class TacLaunchInfo
    {
        public TacLaunchInfo(string assemblyName, string controlType, object initData, bool show, object parent)
        {
            AssemblyName = assemblyName;
            ControlType = controlType;
        }

        public string AssemblyName { get; }

        public string ControlType { get; }
    }
}
