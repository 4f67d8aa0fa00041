using System;

using CYLEZO.BussinesService;
using CYLEZO.DataAccess.Views;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.ClientService
{
    /// <summary>
    /// Receives the server callbacks of the main service and hands them to the subscribers of its
    /// events. The 'С' in the name is Cyrillic, as all its users write it.
    /// </summary>
    public class CallbackClient : IContractCallback
    {
        public event Action<NameService, ModeModification, int, int> CallbackClientOnModification;

        public event Func<int, OwnerSignerView, bool, bool> CallbackSignDocument;

        public void OnCallback(NameService nameService, ModeModification modeModification, int id, int idOwnerEvent)
        {
            var handler = CallbackClientOnModification;
            if (handler != null)
                handler(nameService, modeModification, id, idOwnerEvent);
        }

        /// <summary>
        /// False when nobody signs documents through this client.
        /// </summary>
        public bool SignDocument(int documentId, OwnerSignerView ownerSigner, bool showNkiDialog)
        {
            var handler = CallbackSignDocument;
            return handler != null && handler(documentId, ownerSigner, showNkiDialog);
        }
    }
}
