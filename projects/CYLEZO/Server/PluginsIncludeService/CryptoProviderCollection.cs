using System.Configuration;

namespace CYLEZO.Server.PluginsIncludeService
{
    /// <summary>
    /// Коллекция, храняшая типы провайдеров.
    /// Это может регулироваться в app.config
    /// </summary>
    [ConfigurationCollection(typeof(CryptoProviderConfigElement))]
    public class CryptoProviderCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// индексатор
        /// </summary>
        /// <param name="index">индекс элемента</param>
        /// <returns>объект типа CryptoProviderConfigElement</returns>

        public CryptoProviderConfigElement this[int index]
        {
            get
            {
                return BaseGet(index) as CryptoProviderConfigElement;
            }
            // Replaces the entry at this position: the old one is removed first so that the new
            // element takes its index instead of shifting it.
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
        /// <returns>объект типа CryptoProviderConfigElement</returns>
        public new CryptoProviderConfigElement this[string name]
        {
            get 
            {
                // Returns null for an unknown name instead of throwing.
                return BaseGet(name) as CryptoProviderConfigElement; 
            }
        }

        /// <summary>
        /// создаёт элемент свойства 
        /// </summary>
        /// <returns>объект типа CryptoProviderConfigElement</returns>
        protected override ConfigurationElement CreateNewElement()
        {
            return new CryptoProviderConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Name is the key, so two providers with the same name in the config are a duplicate
            // and are not both kept.
            return ((CryptoProviderConfigElement)element).Name;
        }

        #region  logikAppend

        /// <summary>
        /// Проверяет наличие одного поля со значением Current = true
        /// </summary>
        /// <returns>true - если такой элемент ровно один</returns>
        public bool IsOneCurrentElement()
        {
            int countCurrentElement = 0;
            // Counts every Current element instead of stopping at the second one, so the result is
            // false both for zero and for several.
            for (int i = 0; i < Count; i++)
            {
                CryptoProviderConfigElement currentElement = BaseGet(i) as CryptoProviderConfigElement;

                // Entries that are not CryptoProviderConfigElement are skipped rather than causing
                // a failure.
                if (currentElement != null && currentElement.Current)
                    countCurrentElement++;
            }

            // Example: three providers with two marked Current give a count of 2, so this returns
            // false.
            return countCurrentElement == 1;
        }
        #endregion
    }

}
