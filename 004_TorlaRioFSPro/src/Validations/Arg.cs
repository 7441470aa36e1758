using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Validations
{
	/// <summary>
	/// Arguments of validation messages that are shown as they are, without translation.
	/// </summary>
	public static class Arg
	{
		public class Render : Translation
		{
			internal Render(string text)
			{
				((ITranslatable)this).Text = text;
			}
		}

		public static Render Literal(string text)
		{
			return new Render(text);
		}
	}
}
