/*
 * Maps a JSON object with snake_case keys onto properties through Newtonsoft.Json attributes. It
 * holds whether the service is available, whether the customer may publish, an access URL, a cloud
 * name, the offered templates and the name of a default template.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorlaRio.FSPro.Publish
{
    public class CloudPublishCapabilities
    {
        [JsonProperty("open_for_business")]
        public bool IsServiceAvailable { get; set; }

        [JsonProperty("customer_has_access")]
        public bool CanPublish { get; set; }

        [JsonProperty("access_url")]
        public string AccessUrl { get; set; }

        [JsonProperty("cloud_name")]
        public string CloudName { get; set; }

        [JsonProperty("available_templates")]
        public IList<CloudPublishTemplate> Templates { get; set; }

        [JsonProperty("default_template")]
        public string DefaultTemplate { get; set; }
    }
}
