namespace UserIUtils.Forms
{
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Drawing;

	/// <summary>
	/// Popup menu for DevExpress grid's control
	/// </summary>
	public class GridContextMenu : ContextMenuStrip
	{
        #region fields

        /// <summary>
        /// Items are keyed by ItemName here and by their GetHashCode value in menuItemsHash, so
        /// every add or update must keep both dictionaries in step.
        /// </summary>
        private readonly Dictionary<string, GridContextItemMenu> menuItems;

        private readonly Dictionary<int, GridContextItemMenu> menuItemsHash;

        #endregion
        #region indexers

        /// <summary>
        /// Item from the menu
        /// </summary>
        /// <param name="name">Item Name</param>
        /// <returns>GridContextItemMenu</returns>
        public GridContextItemMenu this[string name]
        {
            get
            {
                // Only existing names can be read or replaced; this indexer never adds a new
                // entry.
                if (!this.menuItems.ContainsKey(name))
                    throw new ArgumentOutOfRangeException();

                return this.menuItems[name];
            }
            set
            {
                if (!this.menuItems.ContainsKey(name))
                    throw new ArgumentOutOfRangeException();

                // Replacing an entry here updates the name dictionary, the hash dictionary
                // and the visible Items collection.
                GridContextItemMenu oldItem = this.menuItems[name];
                int index = this.Items.IndexOf(oldItem);
                this.menuItemsHash.Remove(oldItem.GetHashCode());
                this.menuItemsHash.Add(value.GetHashCode(), value);
                this.menuItems[name] = value;
                this.Items.Remove(oldItem);
                this.Items.Insert(index, value);
            }
        }
        /// <summary>
        /// Item from the menu
        /// </summary>
        /// <param name="hashCode">Item hashCode</param>
        /// <returns>GridContextItemMenu</returns>
        public GridContextItemMenu this[int hashCode]
        {
            get
            {
                // Lookup uses the value GetHashCode returned when the item was registered.
                if (!this.menuItemsHash.ContainsKey(hashCode))
                    throw new ArgumentOutOfRangeException();

                return this.menuItemsHash[hashCode];
            }
            set
            {
                if (!this.menuItemsHash.ContainsKey(hashCode))
                    throw new ArgumentOutOfRangeException();

                this.menuItemsHash[hashCode] = value;
            }
        }

        #endregion
        #region initialization

        /// <summary>
        /// Creates New DevExpress grid's control
        /// </summary>
        public GridContextMenu()
        {
            this.menuItems = new Dictionary<string, GridContextItemMenu>();
            this.menuItemsHash = new Dictionary<int, GridContextItemMenu>();
        } 

        #endregion
        #region methods

        /// <summary>
        /// Add an item to a Popup menu for DevExpress grid's control
        /// </summary>
        /// <param name="item">Item a Popup menu for DevExpress grid's control</param>
        public void AddGridContextItem(GridContextItemMenu item)
        {
            // The name is the dictionary key, so it must be non-empty; the check throws
            // NullReferenceException, not ArgumentException.
            if (string.IsNullOrEmpty(item.ItemName))
                throw new NullReferenceException("Елемент повинен мати непусте значення в полі 'Name'");

            if (this.menuItems.ContainsKey(item.ItemName))
                throw new Exception(string.Format("В колекції вже існує елемент з назвою '{0}", item.ItemName));
            // The hash entry is added first, so a duplicate hash code throws before the name map
            // or the visible menu change.
            this.menuItemsHash.Add(item.GetHashCode(), item);
            this.menuItems.Add(item.ItemName, item);
            this.Items.Add(item);
        }
        /// <summary>
        /// Add to the menu item
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="text">Text displayed on the form</param>
        /// <param name="image">Icont item</param>
        public void AddGridContextItem(string name, string text, Image image)
        {
            // This repeats the duplicate check before an item is built, so no GridContextItemMenu
            // is created for a name already in use.
            if (this.menuItems.ContainsKey(name))
                throw new Exception(string.Format("В колекції вже існує елемент з назвою '{0}", name));

            this.AddGridContextItem(new GridContextItemMenu(name, text, image));
        }
        /// <summary>
        /// Add to the menu item
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="text">Text displayed on the form</param>
        /// <param name="image">Icon item</param>
        public void AddOrUpdateGridContextItem(string name, string text, Image image)
        {
            if (!this.menuItems.ContainsKey(name))
            {
                this.AddGridContextItem(new GridContextItemMenu(name, text, image));
                return;
            }
            // The hash key is read before Text and Image change, in case GetHashCode depends on
            // them; the entry is then moved to the current hash.
            int oldHashCode = this.menuItems[name].GetHashCode();
            this.menuItems[name].Text = text;
            this.menuItems[name].Image = image;
            this.menuItemsHash.Remove(oldHashCode);
            this.menuItemsHash.Add(this.menuItems[name].GetHashCode(), this.menuItems[name]);
        } 

        #endregion
	}

    /// <summary>
    /// Item for PopUp menu
    /// </summary>
    public class GridContextItemMenu : ToolStripMenuItem
    {
        #region fields

        private readonly string itemName;

        #endregion

        #region initialization
        
        /// <summary>
        /// Item for PopUp menu
        /// </summary>
        /// <param name="name">Item name</param>
        /// <param name="text">Text eleemnt menu</param>
        /// <param name="image">Image item for eleemnt menu</param>
        public GridContextItemMenu(string name, string text, Image image)
            : base(text, image) 
        {
            // ItemName is fixed at construction and is what the menu uses as its key, not the Text
            // shown to the user.
            this.itemName = name;
        } 
        #endregion

        #region properties

        /// <summary>
        /// Name item menu
        /// </summary>
        public string ItemName
        {
            get { return this.itemName; }
        }

        #endregion
    }

}
