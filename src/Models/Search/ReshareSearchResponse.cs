/*
 * Newtonsoft.Json deserializes a search reply into this type, reading resultCount, the status
 * string and the records array, with each array element mapped to a Record.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalbeTec.Reshare.Models.Search {
    public class ReshareSearchResponse
    {
        [JsonProperty("resultCount")]
        public int ResultCount;

        [JsonProperty("records")]
        public List<Record> Records;

        [JsonProperty("status")]
        public string Status;
    }
}
