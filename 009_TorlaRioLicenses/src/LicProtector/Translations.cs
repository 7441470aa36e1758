/*
 * Applies one fixed language setup and a set of replacement interface texts to a licence object.
 * Each extension method first checks that settings.AllowedLanguages is exactly "2" and throws
 * NotSupportedException otherwise. It then sets the default language, then the registration
 * languages, then the custom texts. Two parallel copies exist, one for ILicProtectorEXE312 and one
 * for ILicenseProtector, with identical steps and identical text tables, so any change to one copy
 * must be repeated in the other.
 */
using LicProtector;
using System;

namespace TorlaRio.Licenses.LicProtector
{
	public static class Translations
	{
		/// <summary>
		/// The guard runs before any setter, so a rejected settings object leaves the licence
		/// untouched. A null settings argument throws NullReferenceException when AllowedLanguages
		/// is read.
		/// </summary>
		public static void SetLanguageAndTranslations(this ILicProtectorEXE312 license, LicenseSettings settings)
		{
			// The comparison is exact and ordinal. A value such as "2 " or a list like "2,1" is
			// rejected, and a null AllowedLanguages also fails because null != "2".
			if (settings.AllowedLanguages != "2")
			{
				throw new NotSupportedException("Translations changes made only for English currently");
			}

			// DefaultLanguage is passed on unchecked, so it is not required to match
			// AllowedLanguages.
			license.SetLanguage(settings.DefaultLanguage);
			license.SetRegisterLanguages(settings.AllowedLanguages);

			SetCustomTexts(license);
		}

		/// <summary>
		/// Same steps as the overload above. If the receiver's static type implements both
		/// interfaces, the call is ambiguous and will not compile.
		/// </summary>
		public static void SetLanguageAndTranslations(this ILicenseProtector license, LicenseSettings settings)
		{
			if (settings.AllowedLanguages != "2")
			{
				throw new NotSupportedException("Translations changes made only for English currently");
			}

			license.SetLanguage(settings.DefaultLanguage);
			license.SetRegisterLanguages(settings.AllowedLanguages);

			SetCustomTexts(license);
		}

		/// <summary>
		/// Each text is registered under language "2", matching the only value the guard allows.
		/// Tokens such as $product are passed through unchanged inside the strings.
		/// </summary>
		private static void SetCustomTexts(ILicProtectorEXE312 lic)
		{
			lic.SetCustomText("2", 601, "I have a License Key and I want to activate $product");
			lic.SetCustomText("2", 602, "Enter the License Key to activate $product.");
			// The apostrophe here is the typographic ’ rather than ASCII, so the source file's
			// encoding must keep it intact.
			lic.SetCustomText("2", 603, "You don’t have a License Key?");
			lic.SetCustomText("2", 604, "Buy a License Key");
			lic.SetCustomText("2", 619, "Enter License Key");
			lic.SetCustomText("2", 620, "Where do you find your License Key?");
			lic.SetCustomText("2", 623, "You have to enter a License Key.");
			lic.SetCustomText("2", 626, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 628, "The entered key / ID is not a valid License Key for $product.");
			// Indices 626, 629, 708 and 1769 all receive this same sentence. A wording change has
			// to be made at each of those indices.
			lic.SetCustomText("2", 629, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 630, "The License Key cannot be applied: ");
			// This line holds three named tokens, $phone, $product and $serial, so its wording can
			// be edited freely as long as those tokens stay.
			lic.SetCustomText("2", 635, "Please dial the number $phone to activate $product. When asked please communicate your License Key $serial and an 8-digit code.");
			// This text uses the numbered tokens $1 to $3 instead of named ones. Their order in
			// the sentence is fixed by the number, not by position.
			lic.SetCustomText("2", 640, "You requested an Unlock Key on $1 for the License Key $2. Activation Method: $3.");
			lic.SetCustomText("2", 656, "License Key required");
			lic.SetCustomText("2", 657, "To further use this product you have to activate it by entering a License Key.");
			// The \n escapes produce a blank line between the two paragraphs.
			lic.SetCustomText("2", 658, "To get a valid License Key, you have to buy the product. You can activate it any time. \n\nIf you don’t have a License Key, you can continue with the evaluation version.");
			lic.SetCustomText("2", 669, "License Key");
			lic.SetCustomText("2", 703, "The license is locked or was returned. The following options are available:\n\nYou may deactivate the copy of $product which was installed on another computer and activate it on this computer.\n\nYou may buy a new License Key.");
			// Index 707 repeats the label used for 669.
			lic.SetCustomText("2", 707, "License Key");
			lic.SetCustomText("2", 708, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 725, "The maximum allowable number of activations for this copy of $product has been reached. The following options are available:\n\nYou can deactivate the copy of $product, which was installed on another computer, and activate it on this computer.\n\nYou can buy a new License Key.");
			lic.SetCustomText("2", 749, "To use this product you have to activate it by entering a License Key.");
			lic.SetCustomText("2", 1141, "A License Key is not available.");
			lic.SetCustomText("2", 1765, "To activate the product you need a License Key. This License Key can be found in the package. If you have received this product online or you have done a download, you can find the License Key on your confirmation message.");
			lic.SetCustomText("2", 1769, "The entered License Key does not seem to be correct. Please check it.");
			// Line breaks here are written as %0D%0A, the percent-encoded carriage return and line
			// feed, unlike the \n used at 1778. The text carries the numbered tokens $1 to $9.
			lic.SetCustomText("2", 1775, "Activation-Request for $1 ($2) %0D%0APlease do not change the following information%0D%0AName/Company: $3%0D%0ALicense Key: $4%0D%0AE-Mail-Address: $5%0D%0AInstallation Codes: %0D%0A$6%0D%0A$7%0D%0AProject:$8 - $9%0D%0AUser Info: %0D%0A(here you can write comments to the Activation Center)%0D%0A");
			// This text has two spaces after "Name/Company:" and seven numbered tokens, $1 to $7.
			lic.SetCustomText("2", 1778, "Name/Company:  $1\n\nLicense Key: $2\n\nE-Mail-Address: $3\n\nInstallation Codes: \n$4\n\n\n$5\nProject: $6 - $7");
		}

		/// <summary>
		/// Mirror of the ILicProtectorEXE312 table above. Indices, language code and texts must
		/// stay identical in both.
		/// </summary>
		private static void SetCustomTexts(ILicenseProtector lic)
		{
			lic.SetCustomText("2", 601, "I have a License Key and I want to activate $product");
			lic.SetCustomText("2", 602, "Enter the License Key to activate $product.");
			lic.SetCustomText("2", 603, "You don’t have a License Key?");
			lic.SetCustomText("2", 604, "Buy a License Key");
			lic.SetCustomText("2", 619, "Enter License Key");
			lic.SetCustomText("2", 620, "Where do you find your License Key?");
			lic.SetCustomText("2", 623, "You have to enter a License Key.");
			lic.SetCustomText("2", 626, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 628, "The entered key / ID is not a valid License Key for $product.");
			lic.SetCustomText("2", 629, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 630, "The License Key cannot be applied: ");
			lic.SetCustomText("2", 635, "Please dial the number $phone to activate $product. When asked please communicate your License Key $serial and an 8-digit code.");
			lic.SetCustomText("2", 640, "You requested an Unlock Key on $1 for the License Key $2. Activation Method: $3.");
			lic.SetCustomText("2", 656, "License Key required");
			lic.SetCustomText("2", 657, "To further use this product you have to activate it by entering a License Key.");
			lic.SetCustomText("2", 658, "To get a valid License Key, you have to buy the product. You can activate it any time. \n\nIf you don’t have a License Key, you can continue with the evaluation version.");
			lic.SetCustomText("2", 669, "License Key");
			lic.SetCustomText("2", 703, "The license is locked or was returned. The following options are available:\n\nYou may deactivate the copy of $product which was installed on another computer and activate it on this computer.\n\nYou may buy a new License Key.");
			lic.SetCustomText("2", 707, "License Key");
			lic.SetCustomText("2", 708, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 725, "The maximum allowable number of activations for this copy of $product has been reached. The following options are available:\n\nYou can deactivate the copy of $product, which was installed on another computer, and activate it on this computer.\n\nYou can buy a new License Key.");
			lic.SetCustomText("2", 749, "To use this product you have to activate it by entering a License Key.");
			lic.SetCustomText("2", 1141, "A License Key is not available.");
			lic.SetCustomText("2", 1765, "To activate the product you need a License Key. This License Key can be found in the package. If you have received this product online or you have done a download, you can find the License Key on your confirmation message.");
			lic.SetCustomText("2", 1769, "The entered License Key does not seem to be correct. Please check it.");
			lic.SetCustomText("2", 1775, "Activation-Request for $1 ($2) %0D%0APlease do not change the following information%0D%0AName/Company: $3%0D%0ALicense Key: $4%0D%0AE-Mail-Address: $5%0D%0AInstallation Codes: %0D%0A$6%0D%0A$7%0D%0AProject:$8 - $9%0D%0AUser Info: %0D%0A(here you can write comments to the Activation Center)%0D%0A");
			lic.SetCustomText("2", 1778, "Name/Company:  $1\n\nLicense Key: $2\n\nE-Mail-Address: $3\n\nInstallation Codes: \n$4\n\n\n$5\nProject: $6 - $7");
		}
	}
}
