/*
 * Defines two configuration elements for .NET configuration sections: one describing a crypto
 * provider entry and one describing a hosted component. Each property keeps its value in the base
 * element's property bag under the attribute name given in its ConfigurationProperty attribute.
 * The component element also finds its service contract interface by creating an instance of the
 * configured type.
 */
namespace CYLEZO.Server.PluginsIncludeService
{
	using System;
    using System.Configuration;
    using System.Linq;
    using System.ServiceModel;
	
    public class CryptoProviderConfigElement : ConfigurationElement
    {
        /// <summary>
        /// Fills the provider-type and algorithm settings; the store path and device type keep
        /// their defaults.
        /// </summary>
        public CryptoProviderConfigElement(string name, string type, int providerType, string algId)
        {
            Name = name;
            Type = type;
            ProviderType = providerType;
            AlgId = algId;
        }

        /// <summary>
        /// Fills the store path and device type settings instead; the provider type and algorithm
        /// keep their defaults.
        /// </summary>
        public CryptoProviderConfigElement(string name, string type, string pathToStore, int deviceType)
        {
            Name = name;
            Type = type;
            DeviceType = deviceType;
            PathToStore = pathToStore;
        }

        /// <summary>
        /// Sets only the key property, so every other property keeps its configuration default.
        /// </summary>
        public CryptoProviderConfigElement(string name)
        {
            Name = name;
        }

        public CryptoProviderConfigElement()
        {
        }

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return ((string) (base["name"])); }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return ((string) (base["type"])); }
            set { base["type"] = value; }
        }

        [ConfigurationProperty("providerType", IsRequired = false)]
        public int ProviderType
        {
			
            // Convert.ToInt32 turns a null stored value into 0.
            get { return Convert.ToInt32(base["providerType"] ); }
            set { base["providerType"] = value; }
        }

        [ConfigurationProperty("algId", IsRequired = false)]
        public string AlgId
        {
            get { return ((string) (base["algId"]) ) ; }
            set { base["algId"] = value; }
        }

        [ConfigurationProperty("deviceType", IsRequired = false)]
        public int DeviceType
        {
            get { return  Convert.ToInt32(base["deviceType"]); }
            set { base["deviceType"] = value; }
        }

        [ConfigurationProperty("pathToStore", IsRequired = false)]
        public string PathToStore
        {
            get { return ((string) (base["pathToStore"])); }
            set { base["pathToStore"] = value; }
        }

        /// <summary>
        /// The attribute is marked required even though a default of false is declared.
        /// </summary>
        [ConfigurationProperty("current", IsRequired = true, DefaultValue = false)]
        public bool Current
        {
            get { return Convert.ToBoolean(base["current"]) ; }
            set { base["current"] = value; }
        }
    }

    public class ComponentConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return ((string) (base["name"])); }
            set { base["name"] = value; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return ((string) (base["type"])) ; }
            set { base["type"] = value; }
        }

        [ConfigurationProperty("binding", IsRequired = true)]
        public string Binding
        {
            get { return ((string) (base["binding"])) ; }
            set { base["binding"] = value; }
        }

        public System.Type ContractType
        {
            get
            {
                // Each read creates a new instance through the type's public parameterless
                // constructor. If the type name cannot be resolved, Type.GetType returns null and
                // CreateInstance throws.
                object instance = Activator.CreateInstance(System.Type.GetType((string) base["type"]));
                // Returns the first implemented interface that carries ServiceContractAttribute,
                // or null if there is none.
                return ( instance.GetType().GetInterfaces()
                                 .FirstOrDefault(i => (i.GetCustomAttributes(true).FirstOrDefault(atr => atr is ServiceContractAttribute)) != null) );
            }
        }
    }

}
