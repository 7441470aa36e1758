/*
 * License and client category enums, each member tagged with a translation key; members take
 * implicit values counting from zero in declaration order.
 */
using System;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Helpers;
namespace TorlaRio.Core.License
{
	/// <summary>
	/// Type of a license.
	/// </summary>
	public enum LicenseType
	{
		[TKey("licPerUser")]
		PerUser,

		[TKey("licPerMachine")]
		PerMachine,

		[TKey("licFloating")]
		Floating,

		[TKey("licYesNo")]
		YesNo
	}


	public enum ClientType
	{
		[TKey("licRetail")]
		Retail,

		[TKey("licCoorporate")]
		Corporate,

		[TKey("licTrial")]
		Trial
	}
}
