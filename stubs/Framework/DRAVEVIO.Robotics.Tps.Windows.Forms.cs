// Stand-in for the pendant framework's forms: the dialog, message box and list view that a view builds on,
// made of the real Windows Forms controls.
namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class GTPUMasterDialog : Form
    {
        public GTPUMasterDialog()
        {
            ClientSize = new Size(640, 390);
            MainPanel = new Panel();
            MainPanel.Size = ClientSize;
            MainPanel.Dock = DockStyle.Fill;
            Controls.Add(MainPanel);
        }

        public Panel MainPanel { get; }

        public new Image Icon { get; set; }

        public void ShowMe(Control parent)
        {
            Owner = parent.FindForm();
            Show();
        }

        public void CloseMe()
        {
            Close();
        }
    }

    public static class GTPUMessageBox
    {
        public static void Show(Control parent, EventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Form box = new Form();
            box.Text = caption;
            box.ClientSize = new Size(400, 140);
            box.FormBorderStyle = FormBorderStyle.FixedDialog;
            Label label = new Label();
            label.Text = text;
            label.SetBounds(10, 10, 380, 80);
            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(310, 100, 80, 30);
            ok.Click += (sender, e) => box.Close();
            box.Controls.Add(label);
            box.Controls.Add(ok);
            box.Owner = parent?.FindForm();
            box.Show();
        }
    }

    public class ListView : System.Windows.Forms.ListView
    {
        public bool ShowNumberOfItems { get; set; }

        public int ItemHeigth { get; set; }

        public ListViewItem SelectedItem
        {
            get { return SelectedItems.Count > 0 ? (ListViewItem)SelectedItems[0] : null; }
        }

        protected override void OnItemActivate(EventArgs e)
        {
            if (SelectedItem == null || SelectedItem.Enabled)
            {
                base.OnItemActivate(e);
            }
        }
    }

    public class ListViewItem : System.Windows.Forms.ListViewItem
    {
        private bool _enabled = true;

        public ListViewItem(string text) : base(text)
        {
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                ForeColor = value ? SystemColors.WindowText : SystemColors.GrayText;
            }
        }
    }

    public class ColumnHeader : System.Windows.Forms.ColumnHeader
    {
    }
}
