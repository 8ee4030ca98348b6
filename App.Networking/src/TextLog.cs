/*
 * Builds log text by chained appends of strings, characters and numbers into one StringBuilder.
 * SetLength cuts the text back, or pads it with '\0' characters when longer, and GetText returns
 * the result.
 */
using System.Text;

namespace App.Networking
{
    internal class TextLog
    {
        private readonly StringBuilder text = new StringBuilder();

        internal TextLog Append(string value)
        {
            text.Append(value);
            return this;
        }

        internal TextLog Append(char value)
        {
            text.Append(value);
            return this;
        }

        internal TextLog Append(int value)
        {
            text.Append(value);
            return this;
        }

        internal void SetLength(int length)
        {
            text.Length = length;
        }

        internal string GetText()
        {
            return text.ToString();
        }
    }
}
