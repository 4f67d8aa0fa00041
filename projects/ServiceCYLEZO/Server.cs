/*
 * Hosts the application's WCF services and prepares shared server settings. The constructor
 * creates the main service host and reads the database connection string. OpenServerHost then
 * opens that host, opens one extra host per configured component, and publishes the service
 * address map, transport channels and the current crypto provider parameters into
 * HighUsageServerVariable before building and downloading certificate revocation lists. Failures
 * in the constructor or in OpenServerHost are written to the event log and set StopedWithError
 * instead of propagating. IsOpeningHosts and HostsClose report on the component hosts only, and
 * ConnectToDatabase probes the database through an NHibernate session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using AppliedProtection;
using CYLEZO.GeneralUseLibrary;
using NHibernate;
using CYLEZO.BussinesService;
using CYLEZO.DataAccess.DataAccess;
using CYLEZO.DataAccess.Repositories;
using CYLEZO.Server.PluginsIncludeService;
using Exception = System.Exception;

namespace CYLEZO.Service
{
    class Server
    {
        #region Fields

        /// <summary>
        /// Nothing in this class sets this flag; it is only stored for callers.
        /// </summary>
        public bool IsConnectedByToDataBase { get; set; }

        /// <summary>
        /// Holds only the component hosts; the main host is kept apart, so it never counts toward
        /// IsOpeningHosts or the result of HostsClose.
        /// </summary>
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        /// <summary>
        /// Once set by the constructor or OpenServerHost it is never cleared.
        /// </summary>
        private bool stopedWithError;
        private readonly ServiceHost svcHostMainService;
        private readonly string connectionString;
        #endregion

        #region Constructors

        public Server()
        {
            // If either step throws, the readonly fields keep whatever was assigned before the
            // failure, possibly null, because they can be set only here.
            try
            {
                this.svcHostMainService = new ServiceHost(typeof (MainBussinesService));
                this.connectionString = this.GetConnectionString();
            }
            catch (Exception Ext)
            {
                CYLEZOEventLog.WriteErrorMessage("Помилка при старті сервісу:\n" + Ext);
                this.stopedWithError = true;
            }
        }

        #endregion

        #region Properties

        public bool StopedWithError
        {
            get { return this.stopedWithError; }
        }

        public string ConnectionString
        {
            get { return this.connectionString; }
        }
        #endregion
        #region Methods

        public void OpenServerHost()
        {
            try
            {
                // The main host is opened before any configuration is read, so a later failure
                // leaves it open, along with any component hosts already added to the list.
                ApplyBehaviours(this.svcHostMainService).Open();
                var section = (Hashtable) ConfigurationManager.GetSection("serviceBaseAddresses");
                var addressBuffered = (string) section["buffered"];
                var sreamedAddress = (string) section["streamed"];

                Dictionary<string, string> addressesService = new Dictionary<string, string>();
                ComponentSection components = ComponentSection.GetConfigSection();

                foreach (ComponentConfigElement component in components.Components)
                {
                    // For each component, the address prefix is the section entry under the
                    // component's name if one exists. Otherwise it is the buffered or streamed
                    // address, chosen by the binding's transfer mode. For example, a streamed
                    // component named Files with no own entry gets the streamed address followed
                    // by "/Files".
                    var serviceBinding = new NetTcpBinding(component.Binding);
                    // A base address under the component's own name gives it its own port (Mono cannot share one).
                    string addressEndpoint = string.Format("{0}/{1}", (string) section[component.Name] ?? (serviceBinding.TransferMode == TransferMode.Buffered ? addressBuffered : sreamedAddress),
                                         component.Name);
                    var currentHost = new ServiceHost(Type.GetType(component.Type));
                    currentHost.AddServiceEndpoint(component.ContractType, serviceBinding, addressEndpoint);
                    currentHost.OpenTimeout = serviceBinding.OpenTimeout;
                    currentHost.CloseTimeout = serviceBinding.CloseTimeout;
                    // With duplicate component names, only the first address is published, but a
                    // host is still created for each entry.
                    if (!addressesService.ContainsKey(component.Name)) 
                        addressesService.Add(component.Name, addressEndpoint);
                    ApplyBehaviours(currentHost).Open();
                    this.hosts.Add(currentHost);
                }
                // Dictionary.Add throws if a component is itself named MainBussinesService; the
                // catch block below then sets the error flag.
                addressesService.Add("MainBussinesService", string.Format("{0}/{1}", addressBuffered, "MainBussinesService"));
                HighUsageServerVariable.AdressServices = addressesService;

                Dictionary<string, string> transportChannels = new Dictionary<string, string>();
                var sectionTransportChannels = (Hashtable)ConfigurationManager.GetSection("transportChannels");
                // When the section is absent, an empty dictionary is published rather than null.
                if (sectionTransportChannels != null)
                {
                    foreach (string tag in sectionTransportChannels.Keys)
                    {
                        transportChannels.Add(tag, (string)sectionTransportChannels[tag]);
                    }
                }
                HighUsageServerVariable.TransportChannels = transportChannels;

                CryptoProviderSection sectionProvider = CryptoProviderSection.GetConfigSection();
                // Only the first provider marked Current is used; if none is marked,
                // ProviderParams keeps its previous value.
                for (int i = 0; i < sectionProvider.CryptoProviders.Count; i++)
                {
                    if (!sectionProvider.CryptoProviders[i].Current) continue;
                    // AlgId is parsed as hexadecimal, so "8004" becomes 32772, and an empty value
                    // becomes 0; a non-hex value throws FormatException and is handled by the
                    // catch below.
                    HighUsageServerVariable.ProviderParams = new CryptoProviderParams
                    {
                        Type = sectionProvider.CryptoProviders[i].Type,
                        ProviderType = sectionProvider.CryptoProviders[i].ProviderType,
                        AlgId = string.IsNullOrEmpty(sectionProvider.CryptoProviders[i].AlgId) ? 0 : Convert.ToInt32(sectionProvider.CryptoProviders[i].AlgId, 16),
                        DeviceType = sectionProvider.CryptoProviders[i].DeviceType,
                        PathToStore = sectionProvider.CryptoProviders[i].PathToStore,
                    };
                    break;
                }
                // Revocation lists are built from the organization certificates only after the
                // provider has been chosen.
                AppliedProtection.CrlManager.CreateCrlList(OrganizationDataAccess.GetOrganizationCerts());
                AppliedProtection.CrlManager.DownloadCrlFiles();
            }
            catch (Exception Ext)
            {
                CYLEZOEventLog.WriteErrorMessage("Помилка при старті сервісу:\n" + Ext);
                this.stopedWithError = true;
            }
        }

        /// <summary>
        /// Mono does not apply the behaviour attributes of a service class ([ErrorHandler],
        /// [SessionShutdownBehaviour]) by itself, so they are added to the host's description.
        /// </summary>
        private static ServiceHost ApplyBehaviours(ServiceHost host)
        {
            // GetCustomAttributes(true) also returns inherited attributes; a behaviour is skipped
            // if one of the same type is already present. Contract behaviours reach only the
            // endpoints that exist at call time, which is why component hosts are passed in after
            // AddServiceEndpoint.
            foreach (var attribute in host.Description.ServiceType.GetCustomAttributes(true))
            {
                if (attribute is IServiceBehavior && !host.Description.Behaviors.Contains(attribute.GetType()))
                    host.Description.Behaviors.Add((IServiceBehavior) attribute);
                if (attribute is IContractBehavior)
                    foreach (var endpoint in host.Description.Endpoints.Where(e => !e.Contract.Behaviors.Contains(attribute.GetType())))
                        endpoint.Contract.Behaviors.Add((IContractBehavior) attribute);
            }
            return host;
        }

        public bool IsOpeningHosts()
        {
            // An empty host list yields false; otherwise the result is true only when every host
            // is Opened, using the non-short-circuit & operator.
            bool result = this.hosts.Count > 0;
            // ReSharper disable AccessToModifiedClosure
            return this.hosts.Aggregate(result, (current, t) => current & t.State == CommunicationState.Opened);
            // ReSharper restore AccessToModifiedClosure
        }

        public bool HostsClose()
        {
            // Hosts are closed one after another with a 100 ms pause, and exceptions from Close
            // are not caught here. The result treats Closing as success and is true for an empty
            // list; the main host is closed only if it is Opened and does not affect the result.
            foreach (ServiceHost host in this.hosts)
            {
                host.Close();
                System.Threading.Thread.Sleep(100);
            }
            // ReSharper disable AccessToModifiedClosure
            bool result = this.hosts.Aggregate(true, (current, t) => current & (t.State == CommunicationState.Closed || t.State == CommunicationState.Closing));
            // ReSharper restore AccessToModifiedClosure
            if (this.svcHostMainService != null && this.svcHostMainService.State == CommunicationState.Opened)
                this.svcHostMainService.Close();
            return result;
        }

        public bool ConnectToDatabase()
        {
            bool result = false;
            ISession session = null;
            try
            {
                // Success means a connection could actually be opened: the using block disposes
                // it, and the session is closed in finally even on failure, in which case the
                // error is logged and false is returned.
                session = NHibernateHelper.OpenSession();
                using (session.Connection)
                {
                    if(session.Connection.State != ConnectionState.Open)
                        session.Connection.Open();
                }
                result = true;
            }
            catch(Exception exception)
            {
                CYLEZOEventLog.WriteErrorMessage(exception.Message + "\n" + exception);
            }
            finally
            {
                if(session != null)
                    session.Close();
            }
            return result;
        }

        private string GetConnectionString()
        {
            // Returns null when ConnectionStrings is null and throws when the collection is empty;
            // the named entry is looked up only when at least one connection string exists.
            string result = null;
            if(ConfigurationManager.ConnectionStrings != null)
            {
                if (ConfigurationManager.ConnectionStrings.Count > 0)
                    result = ConfigurationManager.
                    ConnectionStrings["CYLEZO.EssentialDataLayer.Properties.Settings.CYLEZOConnectionString"].ConnectionString;
                else
                    throw new Exception("В конфігураційному файлі не вказано рядок зв'язку з БД");
            }
            return result;
        }
        #endregion
    }
}
