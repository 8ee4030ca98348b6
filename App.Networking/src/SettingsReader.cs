/*
 * Splits one setting text at its first '=' into a name and a value, then reads the value as text,
 * int, long or bool. With no '=' the request is a query and the value stays empty.
 */
using System;
using System.Globalization;

namespace App.Networking
{
    /// <summary>
    /// One setting request: "Name" asks for the value, "Name=Value" assigns it. Names compare
    /// without regard to case.
    /// </summary>
    internal class SettingsReader
    {
        private readonly string name;
        private readonly string value = "";
        private readonly bool query;

        public SettingsReader(string text)
        {
            // The first '=' splits, so "Path=a=b" gives name "Path" and value "a=b". "Timeout=" is
            // an assignment of an empty value, not a query.
            int equals = text.IndexOf('=');
            query = equals < 0;
            name = query ? text : text.Substring(0, equals);
            if (!query) value = text.Substring(equals + 1);
        }

        internal bool IsNamed(string setting)
        {
            // Only the stored name is trimmed, not the argument, so " Timeout " matches "timeout".
            return string.Equals(name.Trim(), setting, StringComparison.OrdinalIgnoreCase);
        }

        internal bool IsQuery()
        {
            return query;
        }

        internal string GetValue()
        {
            return value;
        }

        internal int GetInt()
        {
            // The value is trimmed and parsed with the invariant culture, so an empty or
            // non-numeric value makes int.Parse throw.
            return int.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        internal long GetLong()
        {
            return long.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        internal bool GetBool()
        {
            string text = value.Trim();
            // Only "1" or "true" in any case gives true; "yes", "0" and "" all give false.
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
