/*
 * Data contracts sent to the license server as JSON and kept in the local store: the session
 * describing the account, the machine and its validity, plus the trial request. Sending is not a
 * data member. While it is true, the ShouldSerialize methods, which Newtonsoft.Json honours by
 * name, omit the product and feature flags.
 */
using System;
using System.Runtime.Serialization;
using TorlaRio.Core.CompositeRoles.UI;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
namespace TorlaRio.Licenses.LicProtector
{
	[DataContract]
	public class CloudSession : CloudIdBasedEntity, ICloudSession, IFeatureSession
	{
		[DataMember]
		public string LicenseName { get; set; }
		[DataMember]
		public long Version { get; set; }
		[DataMember]
		public long AccountId { get; set; }
		[DataMember]
		public string UserName { get; set; }
		[DataMember]
		public string Password { get; set; }
		[DataMember]
		public string SystemId { get; set; }
		[DataMember]
		public string SystemName { get; set; }
		[DataMember]
		public bool Trial { get; set; }
		[DataMember]
		public DateTime LastHeartBeat { get; set; }
		/// <summary>
		/// ValidUntil is the signed session expiry checked on each validation. LicenseValidUntil is
		/// the license's own end date, used for NeedToConnectToServer and expiry warnings.
		/// </summary>
		[DataMember]
		public DateTime ValidUntil { get; set; }
		[DataMember]
		public DateTime LicenseValidUntil { get; set; }
		[DataMember]
		public string Signature { get; set; }
		[DataMember]
		public string ProductVersion { get; set; }
		[DataMember(Name = "sharePointConnector")]
		public bool? SharePointIntegration { get; set; }
		[DataMember(Name = "premiumPublications")]
		public bool? AdvancedTemplateEnabled { get; set; }

		public bool Sending { get; set; }
		[DataMember(Name = "productId")]
		public int? ProductId {get; set; }


		public bool ShouldSerializeSharePointIntegration()
		{
			return !Sending;
		}
		public bool ShouldSerializeAdvancedTemplateEnabled()
		{
			return !Sending;
		}
		public bool ShouldSerializeProductId()
		{
			return !Sending;
		}
	}

	[DataContract]
	public class TrialRequest : CloudIdBasedEntity
	{
		[DataMember]
		public int Version { get; set; }
		[DataMember]
		public string Email { get; set; }
		[DataMember]
		public string FirstName { get; set; }
		[DataMember]
		public string LastName { get; set; }
		[DataMember]
		public bool NewAccount { get; set; }
	}
}
