/*
 * Typed reply for an attachment upload; AttachFile only checks whether an error came back.
 */
namespace TorlaRio.Core
{
    public class AttachFileResponse
    {
        public long id { get; set; }
        public string url { get; set; }
    }
}
