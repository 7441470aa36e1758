using System.Resources;

namespace TorlaRio.Core.I18n
{
	/// <remarks>
	/// Known Items (only needed for RTL):
	/// FSToolbarPanelControl ControlElement (Template)
	/// FSTemplateView {Description (Always defined once on Template), ControlElement()}
	/// </remarks>
	public interface ITranslatable
	{
		/// <summary>
		/// Key identifies the text to translate; Text holds the translated value.
		/// </summary>
		string Key { get; }
		string Text { get; set; }
	}
}
