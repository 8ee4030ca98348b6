using System;

namespace CertificateSelector {
	/// <summary>
	/// The library's internal error: a numeric code and a message. The public classes turn it into
	/// an IPWorksWSException.
	/// </summary>
	internal class ErrorInfo : Exception {
		private readonly int code;

		public ErrorInfo(int code, string message) : base(message) {
			this.code = code;
		}

		public ErrorInfo(Exception inner, int code, string message) : base(message, inner) {
			this.code = code;
		}

		public ErrorInfo(Exception inner) : this(inner, 0, MessageOf(inner)) {}

		public int Code { get { return code; } }

		/// <summary>Message text of this error.</summary>
		public string Text() {
			return Message;
		}

		/// <summary>Message text of any exception.</summary>
		public static string MessageOf(Exception e) {
			return e == null ? "" : e.Message;
		}
	}

	/// <summary>Decodes bytes with a named charset; UTF-8 when none is named.</summary>
	internal static class EncodingHelper {
		public static string Decode(byte[] data, string charset) {
			if (data == null) return null;
			return (string.IsNullOrEmpty(charset) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(charset)).GetString(data);
		}
	}

	/// <summary>One Config("Name[=Value]") request: a get when it has no '=', a set otherwise.</summary>
	internal sealed class ConfigReader {
		private readonly string name;
		private readonly string value;
		private readonly bool get;

		public ConfigReader(string setting) {
			int i = setting.IndexOf('=');
			get = i < 0;
			name = (get ? setting : setting.Substring(0, i)).Trim();
			value = get ? "" : setting.Substring(i + 1).Trim();
		}

		public string Name { get { return name; } }

		/// <summary>The setting has this name (case-insensitive).</summary>
		public bool Is(string settingName) {
			return string.Equals(name, settingName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>True when the request reads the setting, false when it sets a value.</summary>
		public bool IsRead() {
			return get;
		}

		public int IntValue() {
			return int.Parse(value);
		}

		public string Value() {
			return value;
		}

		public bool BoolValue() {
			return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
		}
	}
}
