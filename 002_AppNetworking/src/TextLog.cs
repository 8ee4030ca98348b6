using System.Text;

namespace App.Networking
{
    internal class TextLog
    {
        private readonly StringBuilder text = new StringBuilder();

        internal TextLog L(string value)
        {
            text.Append(value);
            return this;
        }

        internal TextLog L(char value)
        {
            text.Append(value);
            return this;
        }

        internal TextLog L(int value)
        {
            text.Append(value);
            return this;
        }

        internal void E(int length)
        {
            text.Length = length;
        }

        internal string j()
        {
            return text.ToString();
        }
    }
}
