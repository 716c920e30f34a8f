/*
 * Deserialization target for a request record that carries states, flags and custom properties.
 * Newtonsoft.Json fills each field from the camel-case property named in its attribute.
 * Value-typed fields take their defaults when a property is missing or null: false for the flags,
 * 0 for the count and DateTime.MinValue for the dates.
 */
using System;
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Models
{
    public class Message
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("dateCreated")]
        public DateTime DateCreated;

        [JsonProperty("requestingInstitutionSymbol")]
        public string RequestingInstitutionSymbol;

        [JsonProperty("patronIdentifier")]
        public string PatronIdentifier;

        [JsonProperty("pickupLocationCode")]
        public string PickupLocationCode;

        [JsonProperty("state")]
        public State State;

        [JsonProperty("unreadMessageCount")]
        public int UnreadMessageCount;

        [JsonProperty("previousStates")]
        public PreviousStates PreviousStates;

        [JsonProperty("systemInstanceIdentifier")]
        public string SystemInstanceIdentifier;

        [JsonProperty("requesterRequestedCancellation")]
        public bool RequesterRequestedCancellation;

        [JsonProperty("isRequester")]
        public bool IsRequester;

        [JsonProperty("customProperties")]
        public CustomProperties CustomProperties;

        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated;

        [JsonProperty("requestToContinue")]
        public bool RequestToContinue;

        [JsonProperty("awaitingProtocolResponse")]
        public bool AwaitingProtocolResponse;

        /// <summary>
        /// Declared as object, so Newtonsoft.Json keeps whatever JSON arrives here as a JToken,
        /// such as a JArray, rather than a typed list.
        /// </summary>
        [JsonProperty("validActions")]
        public object ValidActions;
    }
}
