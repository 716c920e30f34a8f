/*
 * Newtonsoft.Json maps each named JSON property onto these public fields. The status and request
 * objects deserialize into their own model types.
 */
using System;
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Models
{
    public class Audit
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("toStatus")]
        public ToStatus ToStatus;

        [JsonProperty("message")]
        public string Message;

        [JsonProperty("dateCreated")]
        public DateTime DateCreated;

        [JsonProperty("patronRequest")]
        public PatronRequest PatronRequest;

        [JsonProperty("fromStatus")]
        public FromStatus FromStatus;
    }
}
