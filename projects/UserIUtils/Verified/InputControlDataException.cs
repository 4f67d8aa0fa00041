/*
 * Exception for input-validation failures that can carry the offending Control. The overloads
 * taking a Control chain to the base constructors and then store it, and serialization writes and
 * reads it under one key.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Security.Permissions;

namespace UserIUtils.Verified
{
	[Serializable]
	public class InputControlDataException : Exception
	{
		/// <summary>
		/// Null unless one of the overloads taking a Control was used.
		/// </summary>
		private readonly Control inputControl;

		public Control InputControl
		{
			get { return inputControl; }
		}

		public InputControlDataException()
		{ }

		public InputControlDataException(string message)
			: base(message)
		{ }

		public InputControlDataException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		public InputControlDataException(string message, Control inputControl)
			: this(message)
		{
			this.inputControl = inputControl;
		}
		public InputControlDataException(string message, Control inputControl, Exception innerException)
			: this(message, innerException)
		{
			this.inputControl = inputControl;
		}

		protected InputControlDataException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData, or deserialization will not
			// find the value.
			inputControl = (Control)info.GetValue("InputControl", typeof(Control));
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Base data is added first, then the control under the key that the serialization
			// constructor reads.
			info.AddValue("InputControl", inputControl);
		}
	}
}
