/*
 * Wraps one DevExpress bar item as a context-menu entry. Each constructor builds either a check
 * item or an image button on the given BarManager, hooks its ItemClick to raise ItemClickPopup,
 * and subscribes the supplied action to that event. Most properties forward straight to the
 * wrapped item, and DefaultCommand toggles its bold font.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid;

namespace UserIUtils.GridContextMenu
{
	public class GridContextItemMenuPopup
	{
		/// <summary>
		/// Starts false, so setting DefaultCommand to false before any true leaves the item's font
		/// untouched.
		/// </summary>
		private bool defaultCommand = false;
		readonly string name;
		readonly ContextBarShortCut contextBarShortCut;
		BarBaseButtonItem barBaseButtonItem;
		Action itemAction;
		public event Action ItemClickPopup;
		public int ImageIndex
		{
			get { return barBaseButtonItem.ImageIndex; }
			set { barBaseButtonItem.ImageIndex = value; }
		}
		public BarShortcut ItemShortcut
		{
			get { return barBaseButtonItem.ItemShortcut; }
			set { barBaseButtonItem.ItemShortcut = value; }
		}
		public Action ItemAction
		{
			get { return itemAction; }
			private set
			{
				itemAction = value;
				// Subscribing the action to the event makes a click run it through
				// BarBaseButtonItemClick; a null action adds no handler.
				ItemClickPopup += value;
			}
		}
		public bool Enabled
		{
			get { return BarRealButtonItem.Enabled; }
			set { BarRealButtonItem.Enabled = value; }
		}
		public string Caption
		{
			get { return BarRealButtonItem.Caption; }
			set { BarRealButtonItem.Caption = value; }
		}
		public string Name
		{
			get { return name; }
		}
		private bool BoldFont
		{
			set
			{
				barBaseButtonItem.Appearance.Font = BoldStyleFont(barBaseButtonItem.Appearance.Font, value);
				barBaseButtonItem.Appearance.Options.UseFont = true;
			}
		}
		/// <summary>
		/// Returns a new Font with only the Bold flag changed, or the same instance when the font
		/// is null or already has the requested weight; for example, a Bold|Italic font with
		/// bold=false becomes Italic.
		/// </summary>
		private static Font BoldStyleFont(Font font, bool bold)
		{
			if (font != null)
			{
				FontStyle fontStyle = font.Style;
				if (bold)
				{
					if ((fontStyle & FontStyle.Bold) == 0)
					{
						fontStyle |= FontStyle.Bold;
						font = new Font(font, fontStyle);
					}
				}
				else
				{
					if ((fontStyle & FontStyle.Bold) != 0)
					{
						// XOR clears the flag here because the check above proved it is set.
						fontStyle ^= FontStyle.Bold;
						font = new Font(font, fontStyle);
					}
				}
			}
			return font;
		}
		public bool DefaultCommand
		{
			get { return defaultCommand; }
			set
			{
				// Skipping an unchanged value avoids building a new Font on each repeated
				// assignment.
				if (defaultCommand == value) return;
				defaultCommand = value;
				BoldFont = value;
			}
		}
		public BarItemLinkCollection Links
		{
			get { return BarRealButtonItem.Links; }
		}
		public ContextBarShortCut ContextBarShortCut
		{
			get { return contextBarShortCut; }
		}
		public BarBaseButtonItem BarRealButtonItem
		{
			get { return barBaseButtonItem; }
			set { barBaseButtonItem = value; }
		}
		public GridContextItemMenuPopup(BarManager barManager, string name, string text, bool cheked, Action action)
		{
			// Check-item form: it takes no image index, and ContextBarShortCut stays null.
			BarRealButtonItem = new BarCheckItem(barManager, cheked);
			BarRealButtonItem.ItemClick += BarBaseButtonItemClick;
			BarRealButtonItem.Caption = text;
			ItemAction = action;
			this.name = name;
		}
		public GridContextItemMenuPopup(BarManager barManager, string name, string text, int imageIndex, Action action, ContextBarShortCut contextBarShortCut)
		{
			BarRealButtonItem = new BarButtonItem(barManager, text, imageIndex);
			BarRealButtonItem.ItemClick += BarBaseButtonItemClick;
			ItemAction = action;
			this.name = name;
			this.contextBarShortCut = contextBarShortCut;
		}
		private void BarBaseButtonItemClick(object sender, ItemClickEventArgs e)
		{
			// The null check covers an event with no handlers, such as when the action passed in
			// was null.
			if (ItemClickPopup != null) ItemClickPopup();
		}
	}
}
