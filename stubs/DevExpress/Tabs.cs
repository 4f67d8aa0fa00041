// Stands in for DevExpress.XtraTab and DevExpress.XtraTabbedMdi: a tab control over TabControl, and
// a tabbed MDI manager that shows each MDI child of its form as a tab on a strip above the children.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraTab;

namespace DevExpress.XtraTab
{
    [Flags] public enum TabButtons { None = 0, Prev = 1, Next = 2, Close = 4 }
    public enum TabButtonShowMode { Default, Always, WhenNeeded, Never }
    public enum TabOrientation { Default, Horizontal, Vertical }

    public class XtraTabPage : TabPage { }

    public class XtraTabControl : TabControl, ISupportInitialize
    {
        public XtraTabPage SelectedTabPage { get { return SelectedTab as XtraTabPage; } set { SelectedTab = value; } }
        /// <summary>
        /// In this stub this is always the shared UserLookAndFeel.Default, so a change made through
        /// one control's LookAndFeel reaches every control, whereas a DevExpress control has its
        /// own look-and-feel object.
        /// </summary>
        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraTabbedMdi
{
    public class XtraMdiTabPage
    {
        internal readonly ToolStripButton Tab = new ToolStripButton();
        internal XtraMdiTabPage(Form mdiChild) { MdiChild = mdiChild; }
        public Form MdiChild { get; }
        public string Text => MdiChild.Text;
    }

    public class MdiTabPageEventArgs : EventArgs
    {
        public MdiTabPageEventArgs(XtraMdiTabPage page) { Page = page; }
        public XtraMdiTabPage Page { get; }
    }

    public delegate void MdiTabPageEventHandler(object sender, MdiTabPageEventArgs e);

    /// <summary>
    /// Each MDI child of MdiParent gets a tab (a button on a strip at the top of the form) and is
    /// maximised; a click on a tab activates its child, × closes the active child, and a closed child's
    /// page is removed with PageRemoved.
    /// </summary>
    public class XtraTabbedMdiManager : Component, ISupportInitialize
    {
        private readonly ToolStrip strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStripButton closeButton = new ToolStripButton("×") { Alignment = ToolStripItemAlignment.Right };
        private Form mdiParent;

        public XtraTabbedMdiManager() : this(null) { }

        public XtraTabbedMdiManager(IContainer container)
        {
            container?.Add(this);
            strip.Items.Add(closeButton);
            closeButton.Click += (s, e) => mdiParent?.ActiveMdiChild?.Close();
            strip.MouseDown += (s, e) => MouseDown?.Invoke(this, e);
        }

        public List<XtraMdiTabPage> Pages { get; } = new List<XtraMdiTabPage>();
        /// <summary>
        /// These four settings are only stored in this stub. The strip always shows one × button
        /// and never lets tabs be dragged, whereas DevExpress uses them to choose the header
        /// buttons, when they show, how tabs are laid out and whether they can be dragged.
        /// </summary>
        public DefaultBoolean AllowDragDrop { get; set; }
        public TabButtons HeaderButtons { get; set; }
        public TabButtonShowMode HeaderButtonsShowMode { get; set; }
        public TabOrientation HeaderOrientation { get; set; }

        public event MdiTabPageEventHandler PageRemoved;
        public event MouseEventHandler MouseDown;

        public Form MdiParent
        {
            get { return mdiParent; }
            set
            {
                mdiParent = value;
                if (value == null) return;
                value.Controls.Add(strip);
                value.ControlAdded += (s, e) => Watch(e.Control as MdiClient);
                value.MdiChildActivate += (s, e) => ShowActive();
                Watch(value.Controls.OfType<MdiClient>().FirstOrDefault());
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        private void Watch(MdiClient client)
        {
            if (client == null) return;
            client.BringToFront();
            client.ControlAdded += (s, e) => AddPage(e.Control as Form);
        }

        private void AddPage(Form child)
        {
            if (child == null || Pages.Any(p => p.MdiChild == child)) return;
            var page = new XtraMdiTabPage(child);
            page.Tab.Text = child.Text;
            page.Tab.Click += (s, e) => child.Activate();
            child.TextChanged += (s, e) => page.Tab.Text = child.Text;
            child.FormClosed += (s, e) =>
            {
                Pages.Remove(page);
                strip.Items.Remove(page.Tab);
                PageRemoved?.Invoke(this, new MdiTabPageEventArgs(page));
            };
            child.WindowState = FormWindowState.Maximized;
            Pages.Add(page);
            strip.Items.Insert(strip.Items.Count - 1, page.Tab);
        }

        private void ShowActive()
        {
            foreach (XtraMdiTabPage page in Pages) page.Tab.Checked = page.MdiChild == mdiParent.ActiveMdiChild;
        }
    }
}
