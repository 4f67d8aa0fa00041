using System;
using CYLEZO.GeneralUseLibrary;

namespace CYLEZO.DataAccess.Views
{
    /// <summary>
    /// Запис журналу подій; UserName - ім'я співробітника, від якого запис.
    /// </summary>
    public class LogMagazineView : IPrimaryKey
    {
        public int Id { get; set; }
        public DateTime DateAndTime { get; set; }
        public TypeLogMessage TypeLog { get; set; }
        public string Text { get; set; }
        public string DetailMessage { get; set; }
        public string UserName { get; set; }
    }
}
