/*
 * Reads the "components" configuration section and exposes its "componentTypes" list as a
 * ComponentCollection keyed by each element's Name.
 */
using System.Configuration;

namespace CYLEZO.Server.PluginsIncludeService
{
    /// <summary>
    /// Секция компонентов
    /// Обьект создаётся только через вызов функции, т.е. не являясь синглтоном 
    /// </summary>
    public class ComponentSection : ConfigurationSection
    {
        public static ComponentSection GetConfigSection()
        {

            // If the configuration has no "components" section, an empty section is returned
            // instead of null, so callers can read Components without a null check.
            ComponentSection section = (ComponentSection)ConfigurationManager.GetSection("components")
                                     ?? new ComponentSection();

            return section;
        }



        [ConfigurationProperty("componentTypes")]
        public ComponentCollection Components
        {
            get
            {
                return (ComponentCollection)this["componentTypes"];
            }
        }
    }
}
