/*
 * Data contract that adds a serialized string Key to the Id-bearing base.
 */
using System.Runtime.Serialization;

namespace TorlaRio.Licenses.LicProtector
{
    [DataContract]
    public class CloudKey : CloudIdBasedEntity
    {
        [DataMember]
        public string Key { get; set; }
    }
}
