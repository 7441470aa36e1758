/*
 * Declares two session contracts: one with settable account, system, credential, version and
 * validity fields for a license session, the other exposing read-only nullable feature flags and
 * product id.
 */
using System;
namespace TorlaRio.Core.License
{
	public interface ICloudSession
	{
		long AccountId { get; set; }
		DateTime LastHeartBeat { get; set; }
		DateTime LicenseValidUntil { get; set; }
		string Password { get; set; }
		string ProductVersion { get; set; }
		string Signature { get; set; }
		string SystemId { get; set; }
		string SystemName { get; set; }
		bool Trial { get; set; }
		string UserName { get; set; }
		DateTime ValidUntil { get; set; }
		long Version { get; set; }
	}

	public interface IFeatureSession
	{
		int? ProductId { get; }
		bool? SharePointIntegration { get; }
		bool? AdvancedTemplateEnabled { get; }
	}
}
