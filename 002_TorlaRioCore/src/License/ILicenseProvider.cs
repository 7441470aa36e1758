using System;
namespace TorlaRio.Core.License
{
	/// <summary>
	/// Provides ablility to verify current users license.
	/// </summary>
	public interface ILicenseProvider : ILicenseOnlineValidator
	{
		/// <summary>
		/// Gets  the license info.
		/// </summary>
		/// <value>The license information.</value>
		LicenseInfo License { get; }

		/// <summary>
		/// Gets a value indicating whether this instance has error.
		/// </summary>
		/// <value><c>true</c> if this instance has error; otherwise, <c>false</c>.</value>
		bool HasError { get; }

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <value>The error message.</value>
		string ErrorMessage { get; }

		/// <summary>
		/// Validates the license.
		/// </summary>
		void ValidateLicense();

		/// <summary>
		/// Determines whether this instance is demo version.
		/// </summary>
		/// <returns><c>true</c> if this instance is demo version; otherwise, <c>false</c>.</returns>
		bool IsDemoVersion();
		/// <summary>
		/// These members follow ValidateLicense and the activation flow, from viewing and
		/// activating the license to moving it.
		/// </summary>
		void ShowViewer();
		void ShowKeyActivationWindow();
		void PerformSilentActivation();
		void Upload(string uniqueId);
		void Upload();
		void Refresh();
		void Deactivate();
		void Transfer();

		/// <summary>
		/// Together these manage the license session; RefreshSession reports whether the refresh
		/// succeeded.
		/// </summary>
		bool RefreshSession();
		void ReleaseSession();
		string GetLicenseSessionKey();

		event EventHandler<LicenseInfoReceivedEventArgs> LicenseInfoReceived;
	}
}
