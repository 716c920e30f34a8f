/*
 * Models a JSON reply carrying a status, an opaque context, a ReshareRequest, and a message stored
 * as embedded JSON text that is parsed into a Message only when first read.
 */
using Newtonsoft.Json;

namespace RalbeTec.Reshare.Models
{
    public class RequestCreationResponse
    {
        [JsonProperty("status")]
        public int Status;
        
        /// <summary>
        /// Json.NET fills this private field because of the attribute; it holds the raw message
        /// text.
        /// </summary>
        [JsonProperty("message")] 
        private string _messageJson;

        private Message _message;
        
        [JsonProperty("contextObject")]
        public object ContextObject;
        
        [JsonProperty("reshareRequest")]
        public ReshareRequest ReshareRequest;

        public Message Message
        {
            get
            {
                if (_message == null)
                {
                    // With nothing cached and no text, the getter returns null instead of parsing.
                    if (string.IsNullOrWhiteSpace(_messageJson))
                    {
                        return null;
                    }
                }

                if (_message == null)
                {
                    lock (JsonConvert.Null)
                    {
                        _message = JsonConvert.DeserializeObject<Message>(_messageJson);
                    }
                }
                
                return _message;
            }
            set => _message = value;
        }
    }
}
