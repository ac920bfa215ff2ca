/*
 * JSON shapes for modem commands. Each command has a name, its command text, an optional USSD code
 * and an optional timeout, and RunATCommands bundles a list of them with a stop-on-error flag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.ATCommands
{
    public class ATCommandData
    {
        /// <summary>
        /// Null or default values are left out of the JSON, so an unset property never appears in
        /// the output.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CommandName { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Command { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string USSDCode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? Timeout { get; set; }

        public override string ToString()
        {
            // A null Timeout is shown as 10, e.g. name "Balance", command "AT+CUSD" and no timeout
            // give "Balance - AT+CUSD (10 sec.)".
            return $"{CommandName} - {Command} ({Timeout??10} sec.)";
        }
    }

    public class RunATCommands
    {
        public List<ATCommandData> Commands { get; set; }
        /// <summary>
        /// The С in this name is a Cyrillic letter, so a lookup by the all-Latin spelling will not
        /// match.
        /// </summary>
        public bool StopСommandExecutionAfterAnError { get; set; }
    }
}
