using System;

namespace nsoftware.IPWorksWS {
	[Serializable]
	public class IPWorksWSException : Exception {
		public IPWorksWSException() : base() {}
		public IPWorksWSException(string msg) : base(msg) {}
		public IPWorksWSException(string msg, Exception e) : base(msg, e) {}
		protected IPWorksWSException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		/// <summary>Builds the exception from the library's error record, which stays its inner exception.</summary>
		internal IPWorksWSException(CertificateSelector.ErrorInfo e) : base(e.Message, e) {}
	}
}
