using System;

namespace nsoftware.IPWorksWS {
	[Serializable]
	public class IPWorksWSException : Exception {
		private int code;

		public IPWorksWSException() : base() {}
		public IPWorksWSException(string msg) : base(msg) {}
		public IPWorksWSException(string msg, Exception e) : base(msg, e) {}
		protected IPWorksWSException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
			code = info.GetInt32("Code");
		}

		/// <summary>Builds the exception from the library's error record.</summary>
		internal IPWorksWSException(CertificateSelector.ErrorInfo e) : base(e.Message, e) {
			code = e.Code;
		}

		public int Code { get { return code; } }

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Code", code);
		}
	}
}
