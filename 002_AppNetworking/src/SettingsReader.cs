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
            int equals = text.IndexOf('=');
            query = equals < 0;
            name = query ? text : text.Substring(0, equals);
            if (!query) value = text.Substring(equals + 1);
        }

        internal bool b(string setting)
        {
            return string.Equals(name.Trim(), setting, StringComparison.OrdinalIgnoreCase);
        }

        internal bool g()
        {
            return query;
        }

        internal string d()
        {
            return value;
        }

        internal int A()
        {
            return int.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        internal long C()
        {
            return long.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        internal bool T()
        {
            string text = value.Trim();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
