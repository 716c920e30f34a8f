/*
 * Holds only the id property of a deserialized JSON object.
 */
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Models
{
    public class Authority
    {
        [JsonProperty("id")]
        public string Id;
    }
}
