/*
 * Plain event log record holding a time, a user id, a type code, text, detail and a Crc string.
 * Nothing in this class computes or checks Crc.
 */
using System;

namespace CYLEZO.DataAccess.Entities
{
    /// <summary>
    /// Запис журналу подій; TypeLog - значення TypeLogMessage, IdUser - співробітник.
    /// </summary>
    public class LogMagazine
    {
        public virtual int Id { get; set; }
        public virtual DateTime DateAndTime { get; set; }
        public virtual int IdUser { get; set; }
        public virtual int TypeLog { get; set; }
        public virtual string Text { get; set; }
        public virtual string DetailMessage { get; set; }
        public virtual string Crc { get; set; }
    }
}
