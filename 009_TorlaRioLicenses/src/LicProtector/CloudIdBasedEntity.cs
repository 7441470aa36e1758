/*
 * Base data contract whose only serialized member is an integer Id.
 */
using System.Runtime.Serialization;

namespace TorlaRio.Licenses.LicProtector
{
    [DataContract]
    public class CloudIdBasedEntity
    {
        [DataMember]
        public int Id { get; set; }
    }
}
