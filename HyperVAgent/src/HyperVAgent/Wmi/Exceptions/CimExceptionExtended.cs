/*
 * A serializable CimException subclass that adds no members. Each constructor passes its arguments
 * to CimException, so callers can throw and catch it separately from other CIM errors.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Management.Infrastructure;

namespace HyperVAgent.Wmi.Exceptions
{
    [Serializable]
    public class CimExceptionExtended : CimException
    {

        #region Constructor
        public CimExceptionExtended()
			: base()
		{ }

		public CimExceptionExtended(string message)
			: base(message)
		{ }

		public CimExceptionExtended(string message, CimException inner)
			: base(message, inner)
		{ }

		/// <summary>
		/// Serializable exceptions need this constructor to be deserialized.
		/// </summary>
		protected CimExceptionExtended(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
        #endregion

    }
}
