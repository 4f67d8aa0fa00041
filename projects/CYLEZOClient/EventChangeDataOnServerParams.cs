/*
 * Value struct handed to grid forms' UpdateList overrides, bundling two ids, a list of form ids
 * and a ModeModification.
 */
using System.Collections.Generic;

namespace CYLEZO.Client
{
    using CYLEZO.GeneralUseLibrary;

    public struct EventChangeDataOnServerParams
    {
        public int Id;
        public int IdUser;
        public List<int> IdFormsOnUpdate;
        public ModeModification ModeModification;
    }

}
