/*
 * Top-level wrapper of the GraphQL reply; all results sit under data.
 */
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Models
{
    public class SearchResponse
    {
        [JsonProperty("data")]
        public Data Data;

    }
}
