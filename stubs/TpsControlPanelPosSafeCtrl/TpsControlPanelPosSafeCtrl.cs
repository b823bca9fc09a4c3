// Stand-in: a placeholder control panel, an empty dialog that the browser opens.
namespace DRAVEVIO.Robotics.Tps.ControlPanel
{
    using DRAVEVIO.Robotics.Tps.Windows.Forms;

    public class TpsControlPanelPosSafeCtrl : GTPUMasterDialog
    {
    }
}
