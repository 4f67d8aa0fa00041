using System.Configuration;

namespace CYLEZO.Server.PluginsIncludeService
{
    /// <summary>
    /// Коллекция, храняшая типы компонентов
    /// </summary>
    [ConfigurationCollection(typeof(ComponentConfigElement))]
    public class ComponentCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// индексатор
        /// </summary>
        /// <param name="index">индекс элемента</param>
        /// <returns>объект типа ComponentConfigElement</returns>

        public ComponentConfigElement this[int index]
        {
            get
            {
                return BaseGet(index) as ComponentConfigElement;
            }
            // Removes any element already at this index before inserting, so the value takes that
            // position and the count stays the same.
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);

                BaseAdd(index, value);
            }
        }
    
     
        /// <summary>
        /// Индексатор по ключу
        /// </summary>
        /// <param name="name">ключь</param>
        /// <returns>объект типа ComponentConfigElement</returns>
        public new ComponentConfigElement this[string name]
        {
            get 
            {
                // Gives null when no component has this name.
                return BaseGet(name) as ComponentConfigElement; 
            }
        }

        /// <summary>
        /// создаёт элемент свойства 
        /// </summary>
        /// <returns>объект типа ComponentConfigElement</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ComponentConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the key, so components must have distinct names in the config file.
            return ((ComponentConfigElement)element).Name;
        }

    }

}
