/*
 * Holds one search result's title, id and lending-status strings, which Newtonsoft.Json fills from
 * the matching JSON keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalbeTec.Reshare.Models.Search {
    public class Record
    {
        [JsonProperty("title")]
        public string Title;

        [JsonProperty("id")]
        public string Id;

        [JsonProperty("lendingStatus")]
        public List<string> LendingStatus;
    }
}
