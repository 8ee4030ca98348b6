using System.Text;
using System.Text.RegularExpressions;

namespace App.Networking
{
    /// <summary>
    /// The matches of one PatternMatcher call, with the input they were found in.
    /// </summary>
    internal class MatchSet
    {
        private readonly string input;
        private readonly MatchCollection matches;

        public MatchSet(string input, MatchCollection matches)
        {
            this.input = input;
            this.matches = matches;
        }

        public bool Success()
        {
            return matches.Count > 0;
        }

        /// <summary>
        /// The input with every match replaced; $1 and ${name} in the replacement stand for groups.
        /// </summary>
        public string ReplaceWith(string replacement)
        {
            StringBuilder result = new StringBuilder();
            int position = 0;
            foreach (Match match in matches)
            {
                result.Append(input, position, match.Index - position).Append(match.Result(replacement));
                position = match.Index + match.Length;
            }
            return result.Append(input, position, input.Length - position).ToString();
        }
    }
}
