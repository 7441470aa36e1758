using Newtonsoft.Json;

namespace TorlaRio.FSPro.Publish
{
    /// <summary>
    /// A publication template offered by the publishing service, read from its JSON reply.
    /// </summary>
    public class CloudPublishTemplate
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
