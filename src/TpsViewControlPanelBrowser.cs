/*
 * Shows a list of the control panels that the hosting site reports and opens the one the user
 * picks. It does this by loading that panel's assembly, creating the named type and showing it as
 * a child dialog. The constructor subscribes to reflector messages and builds an empty list view.
 * The host must then call Install, which creates the Controller, derives _internalState from its
 * mode and state, hooks its change events and fills the list. Both item activation and the
 * SHOW_SCCP reflector message go through ActivateControlPanelItem, which refuses some panels
 * depending on _internalState and tracks the opened panel in _activeControlPanel until that panel
 * closes.
 */
namespace DRAVEVIO.Robotics.Tps.Views
{

    using System;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.WinCore.DclWrapper;
    using DRAVEVIO.Robotics.Taf.Base;
    using DRAVEVIO.Robotics.Dcl;



    [TacStartPanelInfoAttribute("VIEWCPB_TXT_ABBMENU", "TpsViewControlPanelBrowser.dll", "DRAVEVIO.Robotics.Tps.Views.TpsViewControlPanelBrowser", ImagePath = "tpu-controlPanel32.png", ItemTag = TacStartPanelItemTag.ControlPanel, EnabledInSysFail = true)]
    [TacAttribute(TacContainerType.StartPanel, "VIEWCPB_TXT_TASKBAR", "tpu-controlPanel16.png")]
    public class TpsViewControlPanelBrowser : GTPUMasterDialog, ITacSetup
    {

        private const int notDefined = -1;
        /// <summary>
        /// Compared against TacControlPanelInfo.ControlType, which holds a full type name, so these
        /// must match the panel class name exactly.
        /// </summary>
        private const string _CP_INFO_REG_SETTING = "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelRegionalSettings";
        private const string _CP_INFO_DIAGNOSTICS = "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysDiag";
        /// <summary>
        /// Later checks in Install override earlier ones, so SystemFailure outranks either
        /// operating mode; ManaulFullSpeed is spelled as declared.
        /// </summary>
        private enum InternalState { Normal, Auto, ManaulFullSpeed, SystemFailure };
        private InternalState _internalState = InternalState.Normal;
        private object _initData;
        private ITafSite _itafSite;
        private ImageList _imageListLarge;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _chName;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _chComment;

        /// <summary>
        /// Holds the single panel opened from this browser; it is cleared by
        /// ControlPanelItem_Closed and used to skip reopening the same type.
        /// </summary>
        private GTPUMasterDialog _activeControlPanel = null;

        /// <summary>
        /// Created in Install, not here, so it stays null until the host installs the view;
        /// InitializeControlPanelListView and the event handlers rely on that ordering.
        /// </summary>
        private Controller _dclController = null;

        private TpsResourceManager _tpsRM = new TpsResourceManager();

        public TpsViewControlPanelBrowser()
        {

            try
            {


                // Subscribing before building controls means a message can arrive early, but
                // handling it needs _itafSite, which stays unset until Install.
                TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(OnReflectorMessage), "TpsViewControlPanelBrowser");

                // Must run before ABBinit, which writes to _listView created here.
                InitializeComponent();


                ABBinit();

            }

            catch (Exception Ex)
            {
                // Any construction failure is passed to ExceptionHelp rather than thrown straight
                // out of the constructor.
                ExceptionHelp.GenerateException(this, "TpsViewControlPanelBrowser", Ex);
            }

        }



        /// <summary>
        /// Called by the reflection subsystem.
        /// </summary>
        /// <param name="sender">The object that sent the message.</param>
        /// <param name="message">The message that was sent.</param>
        private void OnReflectorMessage(object sender, TafReflectionMessage message)
        {

            // This view sends its own reflector message in the SHOW_SCCP branch; this check stops
            // it reacting to that echo.
            if (sender == this)
            {
                return;
            }

            try
            {
                if (this.InvokeRequired)
                {
                    // Marshals the call onto the UI thread and re-enters this method there, so the
                    // code below only runs on the control's thread.
                    this.Invoke(new TafReflectorEventHandler(OnReflectorMessage), new object[] { sender, message });
                    return;
                }

                if (message.Category == "TpsViewControlPanelBrowser" && message.Message == "SHOW_SCCP")
                {
                    TacControlPanelInfo safetyControlInfo = GetControlPanelItem("DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelPosSafeCtrl");

                    if (safetyControlInfo != null)
                    {
                        // The SELECT_TAB message is still sent when activation returns early, for
                        // example when the current state refuses this panel or it is already open.
                        ActivateControlPanelItem(safetyControlInfo);

                        TafReflectionMessage msg = new TafReflectionMessage("TpsControlPanelPosSafeCtrl", "SELECT_TAB", this);
                        // Passes the caller's payload through unchanged, so the receiving panel
                        // decides what the data means.
                        msg.Data = message.Data;
                        TafReflector.SendTafReflectorMessage(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnReflectorMessage", ex);
            }
        }

        private void InitializeControlPanelListView()
        {

            // Create Columns

            _chName = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            // The two column widths add up to 640 pixels.
            _chName.Width = 200;
            _chName.Text = _tpsRM.GetString("VIEWCPB_TXT_LHNAME");

            _chComment = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _chComment.Width = 440;
            _chComment.Text = _tpsRM.GetString("VIEWCPB_TXT_LHCOM");

            _imageListLarge = new ImageList();
            _imageListLarge.ImageSize = new System.Drawing.Size(32, 32);

            _listView.View = System.Windows.Forms.View.Details;
            _listView.ShowNumberOfItems = true;
            _listView.Columns.Add(_chName);
            _listView.Columns.Add(_chComment);
            // Rows are 34 pixels high so the 32x32 icons in _imageListLarge fit with a small
            // margin.
            _listView.ItemHeigth = 34;
            _listView.SmallImageList = _imageListLarge;

            DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item;

            // If the site does not implement ITafTPAppControlInfoSite, the list stays empty but
            // keeps its columns.
            ITafTPAppControlInfoSite cpInfoSite = _itafSite as ITafTPAppControlInfoSite;
            if (cpInfoSite != null)
            {
                TacControlPanelInfos cpsInfo;
                cpInfoSite.GetControlPanelTypes(out cpsInfo);

                _listView.SuspendLayout();

                foreach (TacControlPanelInfo cpInfo in cpsInfo)
                {
                    if (cpInfo.ShowInCPListView)
                    {
                        // For this panel, the listed comment is replaced when any one of the three
                        // options is present; the check runs once per fill, so a later option
                        // change is not reflected.
                        if (cpInfo.AssemblyName.EndsWith("TpsControlPanelPosSafeCtrl.dll"))
                        {
                            // Dereferences _dclController, so this method must only run after
                            // Install has created it.
                            if (_dclController.IsOptionPresent("SAFEMOVEPRO") ||
                                _dclController.IsOptionPresent("SAFEMOVEBASIC") ||
                                _dclController.IsOptionPresent("PROFISAFEFD"))
                            {
                                cpInfo.Comment = _tpsRM.GetString("VIEW_TXT_SAFEMOVEPRO_CONTROLPANEL_COMMENT");
                            }
                        }

                        item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(cpInfo.ItemDescription);
                        item.SubItems.Add(cpInfo.Comment);
                        // ListView_ItemActivate casts the Tag back to TacControlPanelInfo, so
                        // every item added here must carry one.
                        item.Tag = cpInfo;

                        if (cpInfo.ItemImage != null)
                        {
                            _imageListLarge.Images.Add(cpInfo.ItemImage);
                            // Images are appended in item order, so Count - 1 is the index of the
                            // image just added; items without an image get no ImageIndex.
                            item.ImageIndex = _imageListLarge.Images.Count - 1;
                        }

                        if (_internalState == InternalState.SystemFailure)
                        {
                            // Only applies when the state was SystemFailure at fill time; a
                            // failure that happens later does not disable items, but
                            // ActivateControlPanelItem still refuses them.
                            item.Enabled = cpInfo.EnabledInSysFail;
                        }

                        if (Environment.OSVersion.Platform != PlatformID.WinCE)
                        {
                            if (cpInfo.ControlType == _CP_INFO_DIAGNOSTICS ||
                                cpInfo.ControlType == _CP_INFO_REG_SETTING)
                            {
                                // Runs after the system-failure rule, so on non-WinCE platforms
                                // these two panels are disabled whatever EnabledInSysFail says.
                                item.Enabled = false;
                            }
                        }

                        _listView.Items.Add(item);
                    }
                }

                _listView.ResumeLayout();
            }
        }



        #region IDisposable Members

        /// <summary>
        /// Release the resource memory.
        /// </summary>
        /// <param name="disposing">
        /// If disposing equals true, the method has been called directly or indirectly by a user's code. 
        /// Managed and unmanaged resources can be disposed.
        /// If false, only unmanaged resources can be disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {


            try
            {
                // Guards against a second Dispose call repeating the unsubscribe and dispose
                // steps.
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        // Passes null rather than this as the subscriber argument, unlike the
                        // constructor's subscribe call.
                        TafReflector.UnsubscribeCategory(null, new TafReflectorEventHandler(OnReflectorMessage), "TpsViewControlPanelBrowser");

                        if (_listView != null)
                        {
                            // See bug: 3710407 -TpsViewControlPanel do not close down properly.
                            // We need therefore to call the Dispose method manually!
                            _listView.Dispose();
                        }
                        // Cleared even when it was already null, so later code sees a consistent
                        // null.
                        _listView = null;

                        if (_dclController != null)
                        {
                            // Detaching before Dispose stops state or mode events from reaching a
                            // form that is being torn down.
                            _dclController.StateChange -= _dclController_StateChange;
                            _dclController.OperatingModeChange -= _dclController_OperatingModeChange;
                            // Dispose DCL controller as it is dynamically linked
                            _dclController.Dispose();
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException Ex)
            {
                // GeneralException goes to ReThrowException while any other exception goes to
                // GenerateException, matching the pattern used in Install.
                ExceptionHelp.ReThrowException(this, "Dispose", Ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }

        }
        #endregion




        /// <summary>
        /// The list view is sized to MainPanel's client area at construction time and placed one
        /// pixel above the top edge.
        /// </summary>
        private void InitializeComponent()
        {

            _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();

            _listView.Location = new System.Drawing.Point(0, -1);
            _listView.Width = this.MainPanel.ClientRectangle.Width;
            _listView.Height = this.MainPanel.ClientRectangle.Height;

            _listView.ItemActivate += new EventHandler(this.ListView_ItemActivate);

            this.Text = _tpsRM.GetString("VIEWCPB_TXT_TITLE");
            this.Icon = _tpsRM.GetImage("tpu-controlPanel16.png");

            MainPanel.Controls.Add(_listView);

        }


        private void ABBinit()
        {
            _listView.Name = "ConPanLV";
        }



        #region ITafSetup Members

        public void Uninstall()
        {

        }



        /// <summary>
        /// Called by the host after construction; until it runs, _itafSite, _initData and
        /// _dclController are unset. tafSite must be an ITafSite or the cast throws and ends up in
        /// the catch blocks.
        /// </summary>
        public bool Install(object tafSite, object initData)
        {
            try
            {

                // Kept so each launched panel receives the same site and init data through its own
                // Install.
                _initData = initData;
                _itafSite = (ITafSite)tafSite;

                _dclController = new Controller();

                _internalState = InternalState.Normal;
                // Example: mode Auto with state SystemFailure first sets Auto, then SystemFailure
                // overrides it.
                if (_dclController.OperatingMode == Controller.OperatingModeType.Auto) { _internalState = InternalState.Auto; }
                if (_dclController.OperatingMode == Controller.OperatingModeType.ManualFullSpeed) { _internalState = InternalState.ManaulFullSpeed; }
                if (_dclController.State == Controller.StateType.SystemFailure) { _internalState = InternalState.SystemFailure; }

                // Subscribed after the initial state is read, so a change between the read and the
                // subscription is not seen.
                _dclController.StateChange += _dclController_StateChange;
                _dclController.OperatingModeChange += _dclController_OperatingModeChange;

                // Must follow the state setup, because the fill reads _internalState for
                // EnabledInSysFail and _dclController for option checks.
                InitializeControlPanelListView();



            }
            catch (GeneralException Ex)
            {
                ExceptionHelp.ReThrowException(this, "Install", Ex);
            }
            catch (Exception Ex)
            {
                ExceptionHelp.GenerateException(this, "Install", Ex);
            }
            // Every path that reaches this line returns true, including those whose exception went
            // to ExceptionHelp without being thrown.
            return true;
        }

        #endregion


        #region Private helpers


        /// <summary>
        /// Does a linear search of the site's control panel types and returns the first whose
        /// ControlType equals type, or null when nothing matches or the site lacks the interface.
        /// </summary>
        private TacControlPanelInfo GetControlPanelItem(string type)
        {
            ITafTPAppControlInfoSite cpInfoSite = _itafSite as ITafTPAppControlInfoSite;
            if (cpInfoSite != null)
            {
                TacControlPanelInfos cpsInfo;
                cpInfoSite.GetControlPanelTypes(out cpsInfo);

                // Layout is suspended and resumed on both the match and no-match paths, so the
                // calls stay paired.
                _listView.SuspendLayout();

                foreach (TacControlPanelInfo cpInfo in cpsInfo)
                {
                    if (cpInfo.ControlType == type)
                    {
                        _listView.ResumeLayout();
                        return cpInfo;
                    }
                }
                _listView.ResumeLayout();
            }

            return null;
        }

        /// <summary>
        /// Applies the checks in order (listed, not already open, allowed in the current state),
        /// then loads and shows the panel; failures are reported to the user rather than thrown.
        /// </summary>
        private void ActivateControlPanelItem(TacControlPanelInfo cp)
        {
            try
            {
                // Hidden panels are never launched, which also covers the SHOW_SCCP path if the
                // safety panel is not listed.
                if (!cp.ShowInCPListView)
                {
                    return;
                }

                if (_activeControlPanel != null)
                {
                    // Compares against the full type name of the open panel, ignoring case, so
                    // reactivating the open panel does nothing.
                    if (cp.ControlType.Equals(_activeControlPanel.GetType().ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        return;
                    }
                }

                // In system failure, only the SysParam and diagnostics panels may open; any other
                // panel shows a warning box and stops.
                if ((_internalState == InternalState.SystemFailure) && (cp.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelSysParam" && cp.ControlType != _CP_INFO_DIAGNOSTICS))
                {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURE"), _tpsRM.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                    return;
                }

                // In Auto, only the PosSafeCtrl, diagnostics and TouchScreen panels may open; for
                // example, picking regional settings shows the COMMON_TXT_INAUTO box.
                if ((_internalState == InternalState.Auto) && (cp.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelPosSafeCtrl" && cp.ControlType != _CP_INFO_DIAGNOSTICS && cp.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelTouchScreen"))
                {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_INAUTO"), _tpsRM.GetString("COMMON_TXT_INAUTOTITLE"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                    return;
                }

                // ManaulFullSpeed uses the same allowed set as Auto but shows its own message.
                if ((_internalState == InternalState.ManaulFullSpeed) && (cp.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelPosSafeCtrl" && cp.ControlType != _CP_INFO_DIAGNOSTICS && cp.ControlType != "DRAVEVIO.Robotics.Tps.ControlPanel.TpsControlPanelTouchScreen"))
                {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_INMANAULFULLSPEED"), _tpsRM.GetString("COMMON_TXT_INMANAULFULLSPEEDTITLE"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                    return;
                }

                TacLaunchInfo launchInfo = new TacLaunchInfo(cp.AssemblyName, cp.ControlType, null, true, null);

                //
                // Load in the assembly given by the launch info.
                //
                Assembly activeAssembly = TafAssembly.Load(launchInfo.AssemblyName);
                System.Type activeType = null;
                if (activeAssembly != null)
                {
                    // Get an instance of the class that will be used as user control.
                    activeType = activeAssembly.GetType(launchInfo.ControlType);
                    if (activeType != null)
                    {
                        // CreateInstance needs a public parameterless constructor on the panel
                        // type.
                        object controlInstance = System.Activator.CreateInstance(activeType);
                        // Set the taf site property of the browser.
                        if (controlInstance is ITacSetup)
                        {
                            (controlInstance as ITacSetup).Install(_itafSite, _initData);
                        }

                        // A type that is not a GTPUMasterDialog makes this cast throw, which falls
                        // to the general catch below.
                        _activeControlPanel = (GTPUMasterDialog)controlInstance;
                        // The title becomes "<browser title> - <item description>".
                        _activeControlPanel.Text = string.Format("{0} - {1}", this.Text, cp.ItemDescription);
                        // The Closed handler disposes this instance and clears the field so
                        // another panel can be opened.
                        _activeControlPanel.Closed += new EventHandler(ControlPanelItem_Closed);
                        _activeControlPanel.ShowMe(this);
                    }
                }
            }
            catch (GeneralException GEx)
            {
                // Only this specific HResult shows the COMMON_TXT_NOMECHUNIT message; other
                // GeneralExceptions go to the standard handler.
                if (GEx.HResult == -1073436668)
                {
                    GTPUMessageBox.Show(this, null, _tpsRM.GetString("COMMON_TXT_NOMECHUNIT"), _tpsRM.GetString("COMMON_TXT_NOMECHUNITTITLE"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK);
                }
                else
                {
                    ExceptionHelp.HandleException(this, "ActivateControlPanelItem", GEx);
                }
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "ActivateControlPanelItem", Ex);
            }
        }

        #endregion

        #region Events

        private void ListView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem selectedItem = _listView.SelectedItem;
                if (selectedItem != null)
                {
                    // All four InternalState values pass this test, so refusals by state happen
                    // inside ActivateControlPanelItem.
                    if (_internalState == InternalState.Normal || _internalState == InternalState.Auto || _internalState == InternalState.ManaulFullSpeed || _internalState == InternalState.SystemFailure)
                    {
                        TacControlPanelInfo cp = (TacControlPanelInfo)selectedItem.Tag;
                        ActivateControlPanelItem(cp);
                    }
                }
            }
            catch (GeneralException GEx)
            {
                ExceptionHelp.HandleException(this, "ListView_ItemActivate", GEx);
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "ListView_ItemActivate", Ex);
            }
        }

        private void _dclController_StateChange(object sender, Controller.StateTypeArgs state)
        {
            try
            {
                // Only entering SystemFailure is handled; other states leave _internalState as it
                // is, so the failure state persists across later state changes.
                if (state.State == Controller.StateType.SystemFailure)
                {
                    _internalState = InternalState.SystemFailure;

                    if (_activeControlPanel != null)
                    {
                        // Invoke runs ClosePanelItem on the UI thread and waits for it, because
                        // controller events may arrive on another thread.
                        this.Invoke(new EventHandler(ClosePanelItem), sender, new EventArgs());
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "_dclController_StateChange", Ex);
            }
        }

        private void _dclController_OperatingModeChange(object sender, Controller.OperatingModeTypeArgs mode)
        {
            try
            {
                if (mode.OperatingMode == Controller.OperatingModeType.Auto)
                {
                    // Switching to Auto closes any open panel, even one that Auto allows, such as
                    // PosSafeCtrl.
                    _internalState = InternalState.Auto;

                    if (_activeControlPanel != null)
                    {
                        this.Invoke(new EventHandler(ClosePanelItem), sender, new EventArgs());
                    }

                    return;
                }

                if (mode.OperatingMode == Controller.OperatingModeType.ManualFullSpeed)
                {
                    _internalState = InternalState.ManaulFullSpeed;

                    if (_activeControlPanel != null)
                    {
                        this.Invoke(new EventHandler(ClosePanelItem), sender, new EventArgs());
                    }

                    return;
                }

                // Any other mode returns to Normal unless a system failure is recorded, so a mode
                // change does not clear SystemFailure.
                if (_internalState != InternalState.SystemFailure)
                {
                    _internalState = InternalState.Normal;
                }
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "_dclController_OperatingModeChange", Ex);
            }
        }

        private void ControlPanelItem_Closed(object sender, EventArgs e)
        {
            try
            {
                // Uses the field rather than sender, so it assumes the closing dialog is the one
                // still stored in _activeControlPanel.
                _activeControlPanel.Dispose();
                _activeControlPanel = null;
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "ControlPanelItem_Closed", Ex);
            }
        }

        private void ClosePanelItem(object sender, EventArgs e)
        {
            try
            {
                // Only asks the panel to close; disposal and clearing happen in
                // ControlPanelItem_Closed.
                _activeControlPanel.CloseMe();
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "ClosePanelItem", Ex);
            }
        }

        #endregion
    }
}
