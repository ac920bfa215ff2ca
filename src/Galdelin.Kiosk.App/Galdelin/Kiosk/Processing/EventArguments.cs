/*
 * Holds event parameters in a lazily created dictionary and renders them as one string for
 * sending.
 */
using System.Text;
using System.Collections.Generic;

namespace Galdelin.Kiosk.Processing
{
    public class EventArguments
    {
        private Dictionary<string, string> _arguments;

        private Dictionary<string, string> ParsedArgs
        {
            // Created on first access, so the constructor and Add never see null.
            get => _arguments ??= new();
        }

        public string ArgumentString
        {
            get
            {
                // Entry "a"/"b" renders as "a=b;".
                StringBuilder sb = new();
                foreach (KeyValuePair<string, string> oKvp in ParsedArgs)
                {
                    sb.Append(oKvp.Key);
                    sb.Append('=');
                    sb.Append(oKvp.Value);
                    sb.Append(';');
                }
                return sb.ToString();
            }
        }

        public EventArguments(string key, string value)
        {
            ParsedArgs.Add(key, value);
        }

        public void Add(string key, string value)
        {
            // Dictionary.Add throws on a null or already present key.
            ParsedArgs.Add(key, value);
        }
    }
}
