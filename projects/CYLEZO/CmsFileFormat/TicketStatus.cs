/*
 * Ticket status codes, held as a class with predefined instances, so any integer read from a
 * ticket can be wrapped, even one with no named field. Equality and the hash depend only on Code.
 * A status rebuilt from an integer therefore matches the static field with the same code under ==,
 * Equals and in hash sets.
 */
using System;

namespace CmsFileFormat
{
    /// <summary>
    /// Код стану квитанції
    /// </summary>
    public class TicketStatus
    {
        public static readonly TicketStatus Ok = new TicketStatus(0);
        public static readonly TicketStatus GeneralError = new TicketStatus(1);
        public static readonly TicketStatus DocumentAdopted = new TicketStatus(2);
        public static readonly TicketStatus InternalGatewayError = new TicketStatus(3);
        public static readonly TicketStatus WrongSignature = new TicketStatus(4);
        public static readonly TicketStatus UnknownTarget = new TicketStatus(5);
        public static readonly TicketStatus UnknownDocumentType = new TicketStatus(6);
        public static readonly TicketStatus TargetHaveNoCertificate = new TicketStatus(7);
        public static readonly TicketStatus DocumentNumberAlreadyInUse = new TicketStatus(8);

        /// <summary>
        /// Any Int32 is accepted and nothing checks it against the named codes, so new
        /// TicketStatus(42) is valid but equals none of the predefined statuses.
        /// </summary>
        public TicketStatus(Int32 code)
        {
            Code = code;
        }

        /// <summary>
        /// Код, який передається в квитанції
        /// </summary>
        public Int32 Code { get; private set; }

        // A decoded status is a new instance, so statuses compare by code, not by reference.
        public override bool Equals(object obj)
        {
            var other = obj as TicketStatus;
            return other != null && other.Code == Code;
        }

        public override int GetHashCode()
        {
            // The hash is the code itself, which agrees with Equals: equal codes give equal
            // hashes.
            return Code;
        }

        public static bool operator ==(TicketStatus left, TicketStatus right)
        {
            // Nulls are handled before Equals is called. null == null is true, null == Ok is
            // false, and Ok == new TicketStatus(0) is true.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(TicketStatus left, TicketStatus right)
        {
            return !(left == right);
        }
    }
}
