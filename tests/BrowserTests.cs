/*
 * Tests the control panel browser against a site of six registered panels and the simulated
 * controller. Parallel runs are off because the controller's mode, state and options, the
 * reflector's subscriptions and Application.OpenForms are static and shared by every test. xUnit
 * builds a new BrowserTests for each test, and its constructor resets the controller to manual
 * reduced speed, motors on and no options. Start then installs and shows a new browser. The
 * helpers find the list as the first control of MainPanel, activate items through the protected
 * OnItemActivate, and treat a visible form owned by the browser as an opened panel or message.
 * RecordingPanel is loaded from this test assembly and records what the browser hands to its
 * Install.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Views;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.WinCore.DclWrapper;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
    using Xunit;
    using Mode = DRAVEVIO.Robotics.WinCore.DclWrapper.Controller.OperatingModeType;
    using State = DRAVEVIO.Robotics.WinCore.DclWrapper.Controller.StateType;
    using TpsListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using TpsListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

    // A panel of the tests' own: records its Install, or fails with the error handed in as init data.
    public class RecordingPanel : GTPUMasterDialog, ITacSetup
    {
        /// <summary>
        /// Install sets these two fields, so the tests can check the site and init data that the
        /// browser passed on.
        /// </summary>
        public object TafSite;
        public object InitData;

        /// <summary>
        /// Init data that is an Exception makes Install throw a GeneralException around it. That
        /// type copies the inner HResult, so the browser sees, for example, the COMException's
        /// code; any other init data is recorded, and Install succeeds.
        /// </summary>
        public bool Install(object tafSite, object initData)
        {
            if (initData is Exception)
            {
                throw new GeneralException("Install failed", (Exception)initData);
            }
            TafSite = tafSite;
            InitData = initData;
            return true;
        }

        public void Uninstall()
        {
        }
    }

    public class BrowserTests : IDisposable
    {
        private readonly TafSite _site = new TafSite();
        private readonly TpsResourceManager _texts = new TpsResourceManager();
        private readonly Image _image;
        /// <summary>
        /// This field is set only by Start, so a test that never starts a browser leaves it null,
        /// which is why Dispose uses ?.
        /// </summary>
        private TpsViewControlPanelBrowser _browser;

        public BrowserTests()
        {
            _image = _texts.GetImage("tpu-controlPanel16.png");
            // The controller's state is static and outlives each test, so it is reset here;
            // SetOptions with no arguments leaves no option present.
            Controller.SetOperatingMode(Mode.ManualReducedSpeed);
            Controller.SetState(State.MotorsOn);
            Controller.SetOptions();
            // Of these six panels, Hidden stays unlisted because its ShowInCPListView is false.
            // Only Safety has EnabledInSysFail false. Recorder's assembly is this test assembly,
            // so activating it opens a RecordingPanel.
            Add("Safety", "TpsControlPanelPosSafeCtrl.dll", "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelPosSafeCtrl", false, true);
            Add("Configuration", "TpsControlPanelSysParam.dll", "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysParam", true, true);
            Add("Diagnostics", "TpsControlPanelSysDiag.dll", "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysDiag", true, true);
            Add("Regional", "TpsControlPanelRegionalSettings.dll", "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelRegionalSettings", true, true);
            Add("Hidden", "TpsControlPanelTouchScreen.dll", "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelTouchScreen", true, false);
            Add("Recorder", "Tests.dll", typeof(RecordingPanel).FullName, true, true);
        }

        public void Dispose()
        {
            // Closes the browser and the forms it owns, so that no form stays in
            // Application.OpenForms for the next test.
            _browser?.Dispose();
        }

        [Fact]
        public void ListsTheVisiblePanelsGreyingTheSystemPanels()
        {
            Start(null);
            // Five items are expected, with Hidden dropped; Diagnostics and Regional are greyed
            // even with motors on. The second column holds the registered comment.
            Assert.Equal(new[] { "Safety:Safety comment:True", "Configuration:Configuration comment:True", "Diagnostics:Diagnostics comment:False", "Regional:Regional comment:False", "Recorder:Recorder comment:True" },
                Items().Select(item => item.Text + ":" + item.SubItems[1].Text + ":" + item.Enabled));
            // Each item is expected to get its own image index, from 0 to 4 by position, even
            // though all the items share one image.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Items().Select(item => item.ImageIndex));
        }

        [Fact]
        public void InSystemFailureOnlyThePanelsEnabledInSysFailAreEnabled()
        {
            // The state must be set before Start for the list to reflect it. Only Configuration
            // and Recorder are expected to stay enabled: Safety has EnabledInSysFail false, and
            // Diagnostics and Regional were already greyed.
            Controller.SetState(State.SystemFailure);
            Start(null);
            Assert.Equal(new[] { false, true, false, false, true }, Items().Select(item => item.Enabled));
        }

        [Theory]
        [InlineData("SAFEMOVEBASIC", "VIEW_TXT_SAFEMOVEPRO_CONTROLPANEL_COMMENT")]
        [InlineData("OTHER", null)]
        public void ASafetyOptionGivesTheSafetyPanelItsComment(string option, string key)
        {
            // With SAFEMOVEBASIC present, the Safety item's comment is expected to be the text of
            // that key; any other option leaves the registered "Safety comment".
            Controller.SetOptions(option);
            Start(null);
            Assert.Equal(key == null ? "Safety comment" : _texts.GetString(key), Items().First().SubItems[1].Text);
        }

        [Fact]
        public void OpensAPanelOnceUntilItCloses()
        {
            // The init data "init" is expected to reach the panel's Install, and the title is
            // expected to be the VIEWCPB_TXT_TITLE text followed by " - Recorder".
            Start("init");
            Activate("Recorder");
            RecordingPanel panel = (RecordingPanel)OpenPanel();
            Assert.Same(_site, panel.TafSite);
            Assert.Equal("init", panel.InitData);
            Assert.Equal(_texts.GetString("VIEWCPB_TXT_TITLE") + " - Recorder", panel.Text);

            // A second activation is expected to bring back the same instance, and Assert.Single
            // checks that exactly one RecordingPanel among the owned forms is not disposed.
            Activate("Recorder");
            Assert.Same(panel, OpenPanel());
            Assert.Single(_browser.OwnedForms.OfType<RecordingPanel>(), form => !form.IsDisposed);

            // A form shown modelessly is disposed when it closes, so the next activation must
            // create a new panel.
            panel.CloseMe();
            Assert.True(panel.IsDisposed);
            Activate("Recorder");
            Assert.NotSame(panel, Assert.IsType<RecordingPanel>(OpenPanel()));
        }

        [Fact]
        public void AGreyedPanelDoesNotOpen()
        {
            Start(null);
            // Regional is greyed, and TpsListView skips the base OnItemActivate for a disabled
            // selected item, so no owned form may become visible.
            Activate("Regional");
            Assert.DoesNotContain(_browser.OwnedForms, form => form.Visible);
        }

        [Theory]
        [InlineData(Mode.Auto, State.MotorsOn, "Safety", "Configuration", "COMMON_TXT_INAUTO")]
        [InlineData(Mode.ManualFullSpeed, State.MotorsOn, "Safety", "Configuration", "COMMON_TXT_INMANAULFULLSPEED")]
        [InlineData(Mode.ManualReducedSpeed, State.SystemFailure, "Configuration", "Recorder", "COMMON_TXT_INSYSTEMFAILURE")]
        public void TheModeAndStateGuardOpensOnlyItsPanels(Mode mode, State state, string allowed, string refused, string key)
        {
            // The guard is read at Start. In Auto or manual full speed, Configuration is refused
            // and Safety opens. In system failure, Recorder is refused even though its
            // EnabledInSysFail is true, and Configuration opens. A refusal is expected to show the
            // key's text in a message box.
            Controller.SetOperatingMode(mode);
            Controller.SetState(state);
            Start(null);
            Activate(refused);
            Assert.Null(OpenPanel());
            Assert.True(Shows(_texts.GetString(key)));
            Activate(allowed);
            // The description is taken after the last '-' of the title: for example, "title -
            // Safety" gives "Safety".
            Assert.Equal(allowed, OpenPanel().Text.Split('-').Last().Trim());
        }

        [Theory]
        [InlineData(-1073436668, "COMMON_TXT_NOMECHUNIT")]
        [InlineData(-1, null)]
        public void APanelThatFailsShowsItsError(int hResult, string key)
        {
            // The COMException arrives wrapped in RecordingPanel's GeneralException with its
            // HResult kept. The first code is expected to show the NOMECHUNIT text, and -1 is
            // expected to show the wrapper's message, "Install failed".
            Start(new COMException("no unit", hResult));
            Activate("Recorder");
            Assert.Null(OpenPanel());
            Assert.True(Shows(key == null ? "Install failed" : _texts.GetString(key)));
        }

        [Theory]
        [InlineData(Mode.Auto, State.MotorsOn, "Configuration", "COMMON_TXT_INAUTO")]
        [InlineData(Mode.ManualFullSpeed, State.MotorsOn, "Configuration", "COMMON_TXT_INMANAULFULLSPEED")]
        [InlineData(Mode.ManualReducedSpeed, State.SystemFailure, "Safety", "COMMON_TXT_INSYSTEMFAILURE")]
        public void AControllerChangeClosesTheOpenPanelAndSetsTheGuard(Mode mode, State state, string panel, string key)
        {
            Start(null);
            Activate(panel);
            Form open = OpenPanel();
            // SetOperatingMode and SetState raise their events even when the value is unchanged,
            // as in the third case. The open panel is expected to be disposed, and a new
            // activation to be refused with the message.
            Controller.SetOperatingMode(mode);
            Controller.SetState(state);
            Assert.True(open.IsDisposed);
            Assert.Null(OpenPanel());
            Activate(panel);
            Assert.Null(OpenPanel());
            Assert.True(Shows(_texts.GetString(key)));
        }

        [Fact]
        public void BackToManualReducedSpeedEveryPanelOpensUnlessInSystemFailure()
        {
            Start(null);
            // Going back to manual reduced speed is expected to lift the Auto guard.
            Controller.SetOperatingMode(Mode.Auto);
            Controller.SetOperatingMode(Mode.ManualReducedSpeed);
            Activate("Configuration");
            Assert.NotNull(OpenPanel());

            Controller.SetState(State.SystemFailure);
            // Back in manual reduced speed, the guard is expected to hold while the state is
            // system failure, so Safety stays refused.
            Controller.SetOperatingMode(Mode.ManualReducedSpeed);
            Activate("Safety");
            Assert.Null(OpenPanel());
        }

        [Fact]
        public void ShowSccpOpensTheSafetyPanelAndSelectsTheTab()
        {
            Start(null);
            TafReflectionMessage forwarded = null;
            TafReflectorEventHandler handler = (sender, message) => forwarded = message;
            TafReflector.SubscribeCategory(this, handler, "TpsControlPanelPosSafeCtrl");
            try
            {
                // The sender here is not the browser, so the browser is expected to open Safety
                // and pass SELECT_TAB to the Safety panel's category, with itself as sender and
                // the incoming Data.
                Send(this, "SHOW_SCCP");
                Assert.Equal("Safety", OpenPanel().Text.Split('-').Last().Trim());
                Assert.Equal("SELECT_TAB", forwarded.Message);
                Assert.Same(_browser, forwarded.Sender);
                Assert.Equal("tab", forwarded.Data);

                TpsListView list = List();
                bool laidOut = false;
                // The list is expected to still raise Layout after the message has been handled.
                list.Layout += (sender, e) => laidOut = true;
                list.PerformLayout();
                Assert.True(laidOut);
            }
            finally
            {
                // The reflector is static, so the handler must be removed, even on failure, or it
                // would catch messages in later tests. The subscriber argument is ignored, so null
                // is enough.
                TafReflector.UnsubscribeCategory(null, handler, "TpsControlPanelPosSafeCtrl");
            }
        }

        [Fact]
        public void OtherMessagesOpenNothing_NorAnyAfterTheBrowserIsDisposed()
        {
            Start(null);
            // SHOW_SCCP sent with the browser itself as sender, and any other message, are
            // expected to open nothing.
            Send(_browser, "SHOW_SCCP");
            Send(this, "OTHER");
            Assert.Null(OpenPanel());

            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            // Closing disposes the browser, and a later SHOW_SCCP must leave every other open form
            // as it was and add none. The second Dispose in Dispose does nothing.
            _browser.Close();
            Send(this, "SHOW_SCCP");
            Assert.Equal(before.Where(form => form != _browser), Application.OpenForms.Cast<Form>());
        }

        private void Add(string description, string assemblyName, string controlType, bool enabledInSysFail, bool showInCPListView)
        {
            TacControlPanelInfo info = new TacControlPanelInfo();
            info.ItemDescription = description;
            // The tests compare against this comment, which is the description plus " comment".
            info.Comment = description + " comment";
            info.AssemblyName = assemblyName;
            info.ControlType = controlType;
            info.ItemImage = _image;
            info.EnabledInSysFail = enabledInSysFail;
            info.ShowInCPListView = showInCPListView;
            _site.ControlPanels.Add(info);
        }

        private void Start(object initData)
        {
            // Creates a new browser on each call, installing it before it shows, so that each test
            // starts from the controller's current state.
            _browser = new TpsViewControlPanelBrowser();
            _browser.Install(_site, initData);
            _browser.Show();
        }

        private TpsListView List()
        {
            // The list is expected to be the first control that the browser puts on MainPanel.
            return (TpsListView)_browser.MainPanel.Controls[0];
        }

        private TpsListViewItem[] Items()
        {
            return List().Items.Cast<TpsListViewItem>().ToArray();
        }

        private void Activate(string description)
        {
            TpsListView list = List();
            // The selection is cleared first so that SelectedItem is exactly the target; Single
            // throws if the description is missing from the list, as Hidden is.
            list.SelectedItems.Clear();
            Items().Single(item => item.Text == description).Selected = true;
            // MethodInfo.Invoke dispatches virtually, so TpsListView's override runs and can skip
            // a disabled item, as a real activation would.
            typeof(System.Windows.Forms.ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
        }

        private Form OpenPanel()
        {
            // This returns null when no panel is visible and throws if two are. Message boxes are
            // plain Forms, not GTPUMasterDialog, so they are never counted.
            return _browser.OwnedForms.OfType<GTPUMasterDialog>().SingleOrDefault(form => form.Visible);
        }

        private bool Shows(string text)
        {
            // Only the direct child controls of each visible owned form are checked, which covers
            // the message box's label.
            return _browser.OwnedForms.Any(form => form.Visible && form.Controls.Cast<Control>().Any(control => control.Text == text));
        }

        private static void Send(object sender, string message)
        {
            // Every message goes to the browser's category and always carries "tab" as Data, which
            // the Safety test expects to be forwarded.
            TafReflectionMessage msg = new TafReflectionMessage("TpsViewControlPanelBrowser", message, sender);
            msg.Data = "tab";
            TafReflector.SendTafReflectorMessage(msg);
        }
    }
}
