/*
 * Routes server-side change notifications to registered forms and manages the service
 * subscriptions behind them. The callback client pushes each notification into
 * CallbackClientOnModification, which turns it into update, log or stop events. Two dictionaries
 * keyed by the same form identifier hold each form's service and type, and they must change
 * together. AddForm subscribes to a service when its first form registers, and RemoveForm
 * unsubscribes when its last form leaves. Stop and ImmediateHalt drop every registration at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYLEZO.GeneralUseLibrary;
using CYLEZO.Options;


namespace CYLEZO.Client {
  public class GridUpdateManager {
    public event Action<EventChangeDataOnServerParams> GridUpdateManagerOnUpdate;
    public event Action<EventChangeDataOnServerParams> GridUpdateManagerOnUpdateLog;
    public event Action GridUpdateManagerOnStopWork;
    public event Action<ClientOptions> GridUpdateManagerOnRefreshClientOptions;
    /// <summary>
    /// Static, so it is shared by every instance; AddForm and RemoveForm hold it while they change
    /// both dictionaries.
    /// </summary>
    private static readonly object SyncObject = new object();
    /// <summary>
    /// A key of -1 registers a form for log updates on EventProc. Only positive keys receive
    /// GridUpdateManagerOnUpdate.
    /// </summary>
    private readonly Dictionary<int, NameService> queueFormsOnUpdateList;
    private readonly Dictionary<int, Type> queueTypeFormsOnUpdateList; 
    private ClientService.MainInstanceClient mainInstanceClient;
    private ClientService.CallbackClient callbackClient;

    public ClientService.MainInstanceClient MainInstanceClient {
      get { return mainInstanceClient; }
      set { mainInstanceClient = value; }
    }

    public ClientService.CallbackClient CallbackClient {
      get { return callbackClient; }
      // Each assignment attaches both handlers to the new client. Handlers on any earlier client
      // stay attached.
      set {
        callbackClient = value;
        callbackClient.CallbackClientOnModification += CallbackClientOnModification;
        callbackClient.CallbackSignDocument += ClientSignatureUtils.SignedDocument;
      }
    }

    public Dictionary<int, Type> QueueTypeFormsOnUpdateList {
      get { return queueTypeFormsOnUpdateList; }
    }

    private GridUpdateManager(ClientService.MainInstanceClient mainInstanceClient , ClientService.CallbackClient callbackClient) {
      this.mainInstanceClient = mainInstanceClient;
      queueFormsOnUpdateList = new Dictionary<int, NameService>();
      queueTypeFormsOnUpdateList = new Dictionary<int, Type>();
      CallbackClient = callbackClient;
    }

    public static GridUpdateManager Create(ClientService.MainInstanceClient mainClient, ClientService.CallbackClient callbackClient) {
      return new GridUpdateManager(mainClient, callbackClient);
    }


    private void CallbackClientOnModification(NameService nameService, ModeModification modeModification, int id , int idOwnerEvent) {
      if (nameService == NameService.ReloadChatInfo)
        return;

      // If nothing handles stop-work, a ReconnectEvent falls through to the normal routing below.
      if (nameService == NameService.ReconnectEvent && GridUpdateManagerOnStopWork != null) {
        GridUpdateManagerOnStopWork();
        return;
      }
     
      // The log event does not end processing, so EventProc also reaches positive-keyed forms
      // through the general update below.
      if (nameService ==NameService.EventProc) {
        if (GridUpdateManagerOnUpdateLog != null && queueFormsOnUpdateList.ContainsKey(-1)) {
          EventChangeDataOnServerParams param = new EventChangeDataOnServerParams {
            Id = id,
            ModeModification = modeModification,
            IdFormsOnUpdate = new List<int> { -1 }
          };
          GridUpdateManagerOnUpdateLog(param);
        }
      }
      
      if(GridUpdateManagerOnUpdate == null) return;
      // Example: with entries {-1: EventProc, 17: EventProc, 42: other}, an EventProc notification
      // raises the log event with [-1] and the update event with [17].
      var listKeysFormsOnUpdate = queueFormsOnUpdateList.Where(pair => pair.Value == nameService && pair.Key >0).Select(pair => pair.Key).ToList();
      if(listKeysFormsOnUpdate.Count <= 0) return;
      var param1 = new EventChangeDataOnServerParams {
        Id = id,
        IdFormsOnUpdate = listKeysFormsOnUpdate,
        ModeModification = modeModification,
        IdUser = idOwnerEvent
      };
      GridUpdateManagerOnUpdate(param1);
    }
  
    public void AddForm(NameService nameService, int hashCodeForm , Type type) {
      lock (SyncObject) {
        // Subscribes only for the first form of this service, so the server sees one subscription
        // per service.
        if (!queueFormsOnUpdateList.ContainsValue(nameService))
          mainInstanceClient.SubsribeClientToServiceEvent(nameService, BussinesService.HighUsageClientVariable.CurrentSessionId);
        // Dictionary.Add throws on a duplicate identifier, and by then the subscription above may
        // already have been made.
        queueFormsOnUpdateList.Add(hashCodeForm, nameService);
        queueTypeFormsOnUpdateList.Add(hashCodeForm , type);
      }
    }

    public void RemoveForm(int hashCodeForm) {
      lock (SyncObject) {
        if (!queueFormsOnUpdateList.ContainsKey(hashCodeForm) || !queueTypeFormsOnUpdateList.ContainsKey(hashCodeForm))
          return;
        var nameService = queueFormsOnUpdateList[hashCodeForm];
        queueFormsOnUpdateList.Remove(hashCodeForm);
        queueTypeFormsOnUpdateList.Remove(hashCodeForm);
        // When the last form for the service leaves, a channel that is not Opened just sets the
        // stop flag instead of calling the server.
        if (!queueFormsOnUpdateList.ContainsValue(nameService))
          if (mainInstanceClient.State != System.ServiceModel.CommunicationState.Opened)
            ClientAplicationConstant.StopUpdateList = true;
          else
            mainInstanceClient.UnSubsribeClientToServiceEvent(nameService);
      }
    }

    public void ImmediateHalt() {
      Stop();
      ClientAplicationConstant.StopUpdateList = true;
      // Synthesises a ReconnectEvent so stop-work listeners fire. The dictionaries are already
      // empty, so if no one is listening, no update is raised.
      CallbackClientOnModification(NameService.ReconnectEvent, ModeModification.StopServer , -1,0);
    }

    public void Stop() {
      // Distinct ensures each service is unsubscribed once, even if several forms used it.
      foreach (var nameService in queueFormsOnUpdateList.Values.Distinct())
        mainInstanceClient.UnSubsribeClientToServiceEvent(nameService);
      queueFormsOnUpdateList.Clear();
      queueTypeFormsOnUpdateList.Clear();
    }

    public void RefreshClientOptions(ClientOptions clientOptions) {
      if (GridUpdateManagerOnRefreshClientOptions != null)
        GridUpdateManagerOnRefreshClientOptions(clientOptions);
    }
  }
}
