using System;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Транспортний статус документа (поточний або запис його історії).
    /// </summary>
    public class TransportStatuseView
    {
        public int Id { get; set; }
        public TransportStatus TransportStatus { get; set; }
        public string Comment { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
