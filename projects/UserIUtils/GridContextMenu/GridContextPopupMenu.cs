namespace UserIUtils.GridContextMenu
{
    using DevExpress.XtraBars;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using UserIUtils.Forms;
    using System.ComponentModel;
    using System.Linq;
    /// <summary>
    /// Context menu for grid Control
    /// </summary>
    public class GridContextPopupMenu : PopupMenu
    {
        #region fields

        private readonly Dictionary<string, GridContextItemMenuPopup> menuItems;
        /// <summary>
        /// Maps each registered shortcut key to the first item name that claimed it; later items
        /// with the same key are not recorded.
        /// </summary>
        private readonly Dictionary<Keys, string> usedShotCutKeys = new Dictionary<Keys, string>();
        private readonly BarManager barManager;

        #endregion
        #region properties

        /// <summary>
        /// Assigns the image collection. This Property <see cref="ImageList"/>
        /// </summary>
        public ImageList ImageContextMenu
        {
            // Write-only: it sets the images on the bar manager, so it affects every menu sharing
            // that manager.
            set { barManager.Images = value; }
        }

        /// <summary>
        /// shuttling, which was used
        /// </summary>
        public Dictionary<Keys, string> UsedShotCutKeys
        {
            get { return usedShotCutKeys; }
        }

        /// <summary>
        /// Set default command for context menu.
        /// </summary>
        public string DefaultCommand
        {
            get
            {
                // The first item flagged as default gives the name; with no default item this
                // returns an empty string, not null.
                return menuItems.FirstOrDefault(pair => pair.Value.DefaultCommand).Key ?? string.Empty;
            }

            set
            {
                // One pass clears the old default and flags the new one, matched without case,
                // stopping once both are done.
                bool findedOldItem = false;
                bool findedNewItem = false;

                foreach (KeyValuePair<string, GridContextItemMenuPopup> item in menuItems)
                {
                    // An item already flagged is cleared here unless its name matches the value,
                    // in which case it stays flagged.
                    if (item.Value.DefaultCommand && !item.Key.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        item.Value.DefaultCommand = false;
                        findedOldItem = true;
                    }
                    else if (item.Key.Equals(value, StringComparison.OrdinalIgnoreCase))
                    {
                        item.Value.DefaultCommand = true;
                        findedNewItem = true;
                    }
                    if (findedNewItem && findedOldItem)
                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Menu popup event
        /// </summary>
        public event Action OnMenuPopup;
        #region initialization

        /// <summary>
        /// Context menu for grid Control
        /// </summary>
        public GridContextPopupMenu(IContainer icon)
        {

            this.menuItems = new Dictionary<string, GridContextItemMenuPopup>();
            // The manager is created on the given container, so it is disposed together with that
            // container.
            this.barManager = new BarManager(icon);
            Manager = this.barManager;
        }

        /// <summary>
        /// Context menu for grid Control
        /// </summary>
        public GridContextPopupMenu(BarManager br)
        {

            this.menuItems = new Dictionary<string, GridContextItemMenuPopup>();
            // With a shared manager, ImageContextMenu changes the images for all menus using it.
            this.barManager = br;
            Manager = br;
        }

        #endregion

        #region indexers
        /// <summary>
        ///  Element PopUp menu
        /// </summary>
        /// <param name="name">Name PopUp elemnt</param>
        /// <returns>Element PopUp menu</returns>
        public GridContextItemMenuPopup this[string name]
        {
            get
            {
                if (!this.menuItems.ContainsKey(name))
                    throw new ArgumentOutOfRangeException(string.Format("There are no element with name '{0}' in the menu", name));
                return this.menuItems[name];
            }
            set
            {
                // Replacing an entry updates only the dictionary; the bar link added earlier stays
                // in the menu.
                if (!this.menuItems.ContainsKey(name))
                    throw new ArgumentOutOfRangeException(string.Format("There are no element with name '{0}' in the menu", name));
                this.menuItems[name] = value;
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Add an item to a Popup menu for DevExpress grid's control
        /// </summary>
        /// <param name="item">Item a Popup menu for DevExpress grid's control</param>
        private void AddGridContextItem(GridContextItemMenuPopup item)
        {
            if (string.IsNullOrEmpty(item.Name))
                throw new NullReferenceException("Елемент повинен мати не пусте значення в полі 'Name'");

            // Names are unique and matched with case here, though DefaultCommand matches them
            // without case.
            if (this.menuItems.ContainsKey(item.Name))
                throw new Exception(string.Format("В колекції вже існує елемент з назвою '{0}'", item.Name));
            this.menuItems.Add(item.Name, item);

            #region добавление ShortCut

            // The link is added before the shortcut is set, and the shortcut goes on the link's
            // item so it applies to that item.
            BarItemLink links = this.ItemLinks.Add(item.BarRealButtonItem, false);

            // if popup menu has shortcut
            if (item.ContextBarShortCut != null)
            {
                // The display string is saved first and assigned again after the item shortcut is
                // set, so the text from ContextBarShortCut is kept.
                string str = item.ContextBarShortCut.DisplayString;
                links.Item.ItemShortcut = item.ContextBarShortCut;
                links.Item.ItemShortcut.DisplayString = str;
                if (!this.usedShotCutKeys.ContainsKey(item.ContextBarShortCut.Key))
                    this.usedShotCutKeys.Add(item.ContextBarShortCut.Key, item.Name);
            }
            #endregion
        }
        /// <summary>
        /// Add to the menu item
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="text">Text displayed on the form</param>
        /// <param name="imageIndex">Image item</param>
        /// <param name="action">Action <see cref="Action"/></param>
        /// <param name="contextbarShortCut">Shortcut of the item</param>
        public void AddGridContextItem(string name, string text, MenuItemIcon imageIndex, Action action, ContextBarShortCut contextbarShortCut = null)
        {
            // The MenuItemIcon value is cast to an int index into the bar manager's image list.
            var item = new GridContextItemMenuPopup(barManager, name, text, (int) imageIndex, action,contextbarShortCut);
            this.AddGridContextItem(item);
        }
        /// <summary>
        /// Add to the menu item
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="text">Text displayed on the form</param>
        /// <param name="check">if required chech</param>
        /// <param name="action">Action <see cref="Action"/></param>
        public void AddGridContextItem(string name, string text, bool check, Action action)
        {
            this.AddGridContextItem(new GridContextItemMenuPopup(barManager, name, text, check, action));
        }

        /// <summary>
        /// Check of item as an existing item in a PopUp menu
        /// </summary>
        /// <param name="itemName">Name ites</param>
        /// <returns>Are there a given item or not</returns>
        public bool Contains(string itemName)
        {
            return this.menuItems.ContainsKey(itemName);
        }
        /// <summary>
        /// Remove menu item from popup menu
        /// </summary>
        /// <param name="itemName">Name of Item to remove</param>
        public void RemoveItem(string itemName)
        {
            if (string.IsNullOrEmpty(itemName))
                throw new NullReferenceException("Елемент повинен мати непусте значення в полі 'Name'");

            if (!this.menuItems.ContainsKey(itemName))
                throw new NullReferenceException(
                    string.Format("Не існує елемента контекстного меню з назвою '{0}'", itemName));

            // The shortcut entry is removed by key only, so if another item first claimed that
            // key, its entry is removed too.
            GridContextItemMenuPopup itm = menuItems[itemName];
            if (itm.ContextBarShortCut != null && usedShotCutKeys.ContainsKey(itm.ContextBarShortCut.Key))
                usedShotCutKeys.Remove(itm.ContextBarShortCut.Key);

            BarItemLinkCollection links = itm.Links;
            // Only the first link is removed from this menu; an item with no links is just dropped
            // from the dictionary.
            if (links.Count>0)
                this.ItemLinks.Remove(links[0]);
            this.menuItems.Remove(itemName);
        }
        /// <summary>
        /// Item enabled
        /// </summary>
        /// <param name="name">Name item</param>
        /// <param name="enabled"> enabled</param>
        public void EnabledContextMenuItem(string name,bool enabled)
        {
            // An unknown name is ignored rather than throwing, unlike the indexer.
            if(this.menuItems.ContainsKey(name))
                this.menuItems[name].Enabled = enabled;
        }
        /// <summary>
        /// All elements of the menu enabled
        /// </summary>
        /// <param name="enabled">enabled</param>
        public void EnableContextMenuItems(bool enabled)
        {
            foreach (var v in this.menuItems)
            {
                v.Value.Enabled = enabled;
            }
        }
        #endregion
    }
}
