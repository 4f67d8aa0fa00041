// Stands in for DevExpress.XtraBars (with .Docking): the bar manager puts its bars on the form as a
// MenuStrip, ToolStrip or StatusStrip, popup menus show as a ContextMenuStrip, and item shortcuts fire
// from the form's keys. Items raise ItemClick on click; check items toggle first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars.Docking;

namespace DevExpress.XtraBars
{
    public enum BarButtonStyle { Default, Check }
    public enum BarDockStyle { None, Left, Top, Right, Bottom }
    [Flags] public enum BarCanDockStyle { Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, All = 31 }
    public enum BarStaticItemSize { None, Content, Spring }
    public enum MenuDrawMode { Default, SmallImagesText, LargeImagesText }
    public enum BarItemVisibility { Always, Never }

    public class BarShortcut
    {
        public BarShortcut(Keys key)
        {
            Key = key;
            DisplayString = new KeysConverter().ConvertToString(key);
        }

        public Keys Key { get; }
        public string DisplayString { get; set; }
    }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ShortcutItemClickEventArgs : CancelEventArgs
    {
        public ShortcutItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; }
    }

    public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    /// <summary>The links a bar or sub-menu shows; a change rebuilds what is on screen.</summary>
    public class LinksInfo : IEnumerable<LinkPersistInfo>
    {
        private readonly List<LinkPersistInfo> links = new List<LinkPersistInfo>();
        internal event Action Changed;
        public int Count => links.Count;
        public LinkPersistInfo this[int index] => links[index];
        public void Add(LinkPersistInfo link) { links.Add(link); Changed?.Invoke(); }
        public void AddRange(LinkPersistInfo[] items) { links.AddRange(items); Changed?.Invoke(); }
        public void Remove(LinkPersistInfo link) { links.Remove(link); Changed?.Invoke(); }
        public void Clear() { links.Clear(); Changed?.Invoke(); }
        public IEnumerator<LinkPersistInfo> GetEnumerator() => links.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => links.GetEnumerator();
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    public class BarItemLinkCollection : Collection<BarItemLink>
    {
        private readonly bool ownsLinks;
        internal BarItemLinkCollection(bool ownsLinks) { this.ownsLinks = ownsLinks; }

        public BarItemLink Add(BarItem item, bool beginGroup)
        {
            var link = new BarItemLink(item, beginGroup);
            Add(link);
            return link;
        }

        protected override void InsertItem(int index, BarItemLink item)
        {
            base.InsertItem(index, item);
            if (ownsLinks) item.Item.Links.Add(item);
        }

        protected override void RemoveItem(int index)
        {
            if (ownsLinks) this[index].Item.Links.Remove(this[index]);
            base.RemoveItem(index);
        }
    }

    public class BarItem : Component
    {
        private string caption = string.Empty;
        private bool enabled = true;
        private BarItemVisibility visibility;
        private BarShortcut itemShortcut;
        internal readonly List<ToolStripItem> Views = new List<ToolStripItem>();

        internal BarManager Manager { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string Caption { get { return caption; } set { caption = value ?? string.Empty; Update(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Update(); } }
        public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Update(); } }
        public BarShortcut ItemShortcut { get { return itemShortcut; } set { itemShortcut = value; Update(); } }
        public BarItemLinkCollection Links { get; } = new BarItemLinkCollection(false);

        public event ItemClickEventHandler ItemClick;

        internal virtual void PerformClick() { ItemClick?.Invoke(this, new ItemClickEventArgs(this)); }

        internal virtual ToolStripItem CreateView()
        {
            var view = new ToolStripMenuItem();
            view.Click += (s, e) => PerformClick();
            return view;
        }

        internal virtual void UpdateView(ToolStripItem view)
        {
            view.Text = Caption;
            view.Enabled = Enabled;
            view.Available = Visibility != BarItemVisibility.Never;
            var menuItem = view as ToolStripMenuItem;
            if (menuItem != null) menuItem.ShortcutKeyDisplayString = ItemShortcut?.DisplayString;
        }

        internal void Update() { foreach (ToolStripItem view in Views) UpdateView(view); }

        /// <summary>Puts the views of the links into a tool strip collection, replacing what was there.</summary>
        internal static void Fill(ToolStripItemCollection target, IEnumerable<BarItemLink> links)
        {
            Forget(target);
            target.Clear();
            foreach (BarItemLink link in links)
            {
                if (link.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                ToolStripItem view = link.Item.CreateView();
                view.Tag = link.Item;
                link.Item.Views.Add(view);
                link.Item.UpdateView(view);
                target.Add(view);
            }
        }

        private static void Forget(ToolStripItemCollection items)
        {
            foreach (ToolStripItem view in items)
            {
                (view.Tag as BarItem)?.Views.Remove(view);
                var dropDown = view as ToolStripDropDownItem;
                if (dropDown != null) Forget(dropDown.DropDownItems);
            }
        }
    }

    public class BarBaseButtonItem : BarItem
    {
        private int imageIndex = -1;
        public BarBaseButtonItem() { Appearance.Changed += Update; }
        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; Update(); } }
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            ImageList images = Manager?.Images;
            view.Image = images != null && imageIndex >= 0 && imageIndex < images.Images.Count ? images.Images[imageIndex] : null;
            if (Appearance.Options.UseFont) view.Font = Appearance.Font;
        }
    }

    public class BarButtonItem : BarBaseButtonItem
    {
        private bool down;
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) : this(manager, caption, -1) { }

        public BarButtonItem(BarManager manager, string caption, int imageIndex)
        {
            manager?.Items.Add(this);
            Caption = caption;
            ImageIndex = imageIndex;
        }

        public BarButtonStyle ButtonStyle { get; set; }
        /// <summary>The pressed state of a Check-style button, shown as a check mark.</summary>
        public bool Down { get { return down; } set { down = value; Update(); } }

        internal override void PerformClick()
        {
            if (ButtonStyle == BarButtonStyle.Check) Down = !Down;
            base.PerformClick();
        }

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            var menuItem = view as ToolStripMenuItem;
            if (menuItem != null) menuItem.Checked = ButtonStyle == BarButtonStyle.Check && Down;
        }
    }

    public class BarCheckItem : BarBaseButtonItem
    {
        private bool isChecked;
        public BarCheckItem() { }

        public BarCheckItem(BarManager manager, bool isChecked)
        {
            manager?.Items.Add(this);
            this.isChecked = isChecked;
        }

        public bool Checked { get { return isChecked; } set { isChecked = value; Update(); } }

        internal override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            var menuItem = view as ToolStripMenuItem;
            if (menuItem != null) menuItem.Checked = Checked;
        }
    }

    public class BarSubItem : BarItem
    {
        public BarSubItem() { LinksPersistInfo.Changed += Rebuild; }

        public BarSubItem(BarManager manager, string caption) : this()
        {
            manager?.Items.Add(this);
            Caption = caption;
        }

        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
        public MenuDrawMode MenuDrawMode { get; set; }
        public Image LargeGlyph { get; set; }
        public Image LargeGlyphDisabled { get; set; }
        public void AddItem(BarItem item) { LinksPersistInfo.Add(new LinkPersistInfo(item)); }
        public void AddItems(BarItem[] items) { LinksPersistInfo.AddRange(items.Select(i => new LinkPersistInfo(i)).ToArray()); }
        public void ClearLinks() { LinksPersistInfo.Clear(); }

        internal override ToolStripItem CreateView()
        {
            var view = (ToolStripMenuItem)base.CreateView();
            Fill(view.DropDownItems, LinksPersistInfo.Select(l => new BarItemLink(l.Item, l.BeginGroup)));
            return view;
        }

        private void Rebuild()
        {
            foreach (ToolStripMenuItem view in Views.OfType<ToolStripMenuItem>().ToList())
                Fill(view.DropDownItems, LinksPersistInfo.Select(l => new BarItemLink(l.Item, l.BeginGroup)));
        }
    }

    public class BarStaticItem : BarItem
    {
        private BarStaticItemSize autoSize = BarStaticItemSize.Content;
        private StringAlignment textAlignment;
        private int width;

        public BarStaticItemSize AutoSize { get { return autoSize; } set { autoSize = value; Update(); } }
        public StringAlignment TextAlignment { get { return textAlignment; } set { textAlignment = value; Update(); } }
        public int Width { get { return width; } set { width = value; Update(); } }

        internal override ToolStripItem CreateView() => new ToolStripStatusLabel();

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            var label = (ToolStripStatusLabel)view;
            label.Spring = autoSize == BarStaticItemSize.Spring;
            label.AutoSize = autoSize != BarStaticItemSize.None;
            if (autoSize == BarStaticItemSize.None && width > 0) label.Width = width;
            label.TextAlign = textAlignment == StringAlignment.Far ? ContentAlignment.MiddleRight
                : textAlignment == StringAlignment.Center ? ContentAlignment.MiddleCenter : ContentAlignment.MiddleLeft;
        }
    }

    public class BarOptions
    {
        /// <summary>
        /// This option and DrawDragBorder are stored but never read here, so no customization
        /// button or drag border is ever drawn.
        /// </summary>
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DrawDragBorder { get; set; } = true;
        /// <summary>
        /// Stored only in this stub; in DevExpress a bar with UseWholeRow set stretches across its
        /// whole dock row.
        /// </summary>
        public bool UseWholeRow { get; set; }
        public bool DrawSizeGrip { get; set; }
    }

    /// <summary>A bar of the manager: the main menu, a tool bar or the status bar.</summary>
    public class Bar
    {
        internal ToolStrip Strip;
        internal BarManager Manager;

        public Bar() { LinksPersistInfo.Changed += () => Manager?.FillBar(this); }

        public string BarName { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// DockCol and DockRow are never read here; bars go on the form in the order FillBar
        /// reaches them, while DevExpress arranges docked bars by these values.
        /// </summary>
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
        /// <summary>
        /// Not enforced here, and the user cannot move the strips at all; in DevExpress this limits
        /// where a bar may be docked or floated.
        /// </summary>
        public BarCanDockStyle CanDockStyle { get; set; } = BarCanDockStyle.All;
        public BarOptions OptionsBar { get; } = new BarOptions();
        public LinksInfo LinksPersistInfo { get; } = new LinksInfo();
    }

    public class BarDockControl : Panel
    {
    }

    public class BarManagerItems : Collection<BarItem>
    {
        private readonly BarManager manager;
        internal BarManagerItems(BarManager manager) { this.manager = manager; }
        public void AddRange(BarItem[] items) { foreach (BarItem item in items) Add(item); }
        protected override void InsertItem(int index, BarItem item) { item.Manager = manager; base.InsertItem(index, item); }
    }

    public class BarManagerBars : Collection<Bar>
    {
        private readonly BarManager manager;
        internal BarManagerBars(BarManager manager) { this.manager = manager; }
        public void AddRange(Bar[] bars) { foreach (Bar bar in bars) Add(bar); }
        protected override void InsertItem(int index, Bar item) { item.Manager = manager; base.InsertItem(index, item); }
    }

    /// <summary>
    /// Holds the bar items of a form. Its bars go on the form (into the bar dock control of their
    /// side, if there is one) once it is initialised, and a key pressed on the form clicks the item
    /// whose shortcut it is, unless a ShortcutItemClick handler cancels.
    /// </summary>
    public class BarManager : Component, ISupportInitialize, IDXMenuManager
    {
        private Form form;
        private ImageList images;
        private bool initializing;

        public BarManager()
        {
            Items = new BarManagerItems(this);
            Bars = new BarManagerBars(this);
        }

        public BarManager(IContainer container) : this() { container?.Add(this); }

        public BarManagerItems Items { get; }
        public BarManagerBars Bars { get; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }
        public int MaxItemId { get; set; }
        public bool AllowCustomization { get; set; }
        public bool AllowShowToolbarsPopup { get; set; }
        public List<BarDockControl> DockControls { get; } = new List<BarDockControl>();
        public DockManager DockManager { get; set; }

        public ImageList Images
        {
            get { return images; }
            set { images = value; foreach (BarItem item in Items) item.Update(); }
        }

        public Form Form
        {
            get { return form; }
            set
            {
                if (form != null) form.KeyDown -= FormKeyDown;
                form = value;
                if (form == null) return;
                form.KeyPreview = true;
                form.KeyDown += FormKeyDown;
                if (!initializing) foreach (Bar bar in Bars) FillBar(bar);
            }
        }

        public event ShortcutItemClickEventHandler ShortcutItemClick;

        public void BeginInit() { initializing = true; }

        public void EndInit()
        {
            initializing = false;
            foreach (Bar bar in Bars) FillBar(bar);
        }

        internal void FillBar(Bar bar)
        {
            if (form == null || initializing) return;
            if (bar.Strip == null)
            {
                bool bottom = bar.DockStyle == BarDockStyle.Bottom;
                bar.Strip = bottom ? new StatusStrip { SizingGrip = bar.OptionsBar.DrawSizeGrip }
                    : bar == MainMenu ? new MenuStrip() : new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
                DockStyle side = bottom ? DockStyle.Bottom : bar.DockStyle == BarDockStyle.Left ? DockStyle.Left
                    : bar.DockStyle == BarDockStyle.Right ? DockStyle.Right : DockStyle.Top;
                BarDockControl host = DockControls.FirstOrDefault(d => d.Dock == side);
                bar.Strip.Dock = host == null ? side : DockStyle.Fill;
                (host ?? (Control)form).Controls.Add(bar.Strip);
                if (bar == MainMenu && bar.Strip is MenuStrip) form.MainMenuStrip = (MenuStrip)bar.Strip;
            }
            BarItem.Fill(bar.Strip.Items, bar.LinksPersistInfo.Select(l => new BarItemLink(l.Item, l.BeginGroup)));
        }

        private void FormKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled) return;
            foreach (BarItem item in Items.ToList())
            {
                if (item.ItemShortcut == null || item.ItemShortcut.Key != e.KeyData || item.Visibility == BarItemVisibility.Never) continue;
                var args = new ShortcutItemClickEventArgs(item);
                ShortcutItemClick?.Invoke(this, args);
                if (args.Cancel) continue;
                item.PerformClick();
                e.Handled = true;
                return;
            }
        }
    }

    /// <summary>A context menu of bar items, shown as a ContextMenuStrip; Popup is raised before it shows.</summary>
    public class PopupMenu : Component
    {
        private ContextMenuStrip strip;

        public PopupMenu() { }
        public PopupMenu(BarManager manager) { Manager = manager; }

        public BarManager Manager { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection(true);
        public bool Opened => strip != null && strip.Visible;

        public event EventHandler Popup;

        public void AddItems(BarItem[] items) { foreach (BarItem item in items) ItemLinks.Add(item, false); }

        public void InsertItem(BarItemLink beforeLink, BarItem item)
        {
            int index = ItemLinks.IndexOf(beforeLink);
            ItemLinks.Insert(index < 0 ? ItemLinks.Count : index, new BarItemLink(item, false));
        }

        public void ShowPopup(Point point)
        {
            Popup?.Invoke(this, EventArgs.Empty);
            if (strip == null) strip = new ContextMenuStrip();
            BarItem.Fill(strip.Items, ItemLinks);
            strip.Show(point);
        }

        public void HidePopup() { strip?.Close(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) strip?.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }

    public class DockManager : Component, ISupportInitialize
    {
        public DockManager() { }
        public DockManager(IContainer container) { container?.Add(this); }
        public Form Form { get; set; }
        public BarManager MenuManager { get; set; }
        public List<DockPanel> RootPanels { get; } = new List<DockPanel>();
        /// <summary>Kept only: WinForms docking keeps the order the controls were added in.</summary>
        public List<string> TopZIndexControls { get; } = new List<string>();
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>
    /// None of these options is read in this stub: the caption label has no close button and panels
    /// cannot be dragged to another side, unlike DevExpress dock panels.
    /// </summary>
    public class DockPanelOptions
    {
        public bool AllowDockFill { get; set; } = true;
        public bool AllowDockLeft { get; set; } = true;
        public bool AllowDockRight { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
    }

    /// <summary>A panel docked to a side of the form, its caption above its control container.</summary>
    public class DockPanel : Panel
    {
        private readonly Label caption = new Label { Dock = System.Windows.Forms.DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };

        public DockPanel() { Controls.Add(caption); }

        public Guid ID { get; set; }
        public DockPanelOptions Options { get; } = new DockPanelOptions();
        public Size OriginalSize { get; set; }
        public override string Text { get { return caption.Text; } set { caption.Text = value; } }

        public new DockingStyle Dock
        {
            get { return (DockingStyle)Enum.Parse(typeof(DockingStyle), base.Dock == System.Windows.Forms.DockStyle.None ? "Float" : base.Dock.ToString()); }
            set { base.Dock = value == DockingStyle.Float ? System.Windows.Forms.DockStyle.None : (System.Windows.Forms.DockStyle)Enum.Parse(typeof(System.Windows.Forms.DockStyle), value.ToString()); }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (!(e.Control is ControlContainer)) return;
            e.Control.Dock = System.Windows.Forms.DockStyle.Fill;
            e.Control.BringToFront();
        }
    }

    public class ControlContainer : Panel { }
}

namespace DevExpress.XtraBars.Ribbon { internal static class Namespace { } }
