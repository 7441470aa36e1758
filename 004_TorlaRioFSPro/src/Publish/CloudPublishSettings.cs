using System;

namespace TorlaRio.FSPro.Publish
{
    /// <summary>
    /// What the user chose for a publication on the publishing service; a null Password publishes
    /// it without one.
    /// </summary>
    [Serializable]
    public class CloudPublishSettings
    {
        public string PublicationName { get; set; }

        public string Password { get; set; }

        public string TemplateCode { get; set; }
    }
}
