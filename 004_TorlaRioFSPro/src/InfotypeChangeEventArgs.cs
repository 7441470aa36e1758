/*
 * Carries an infotype name and its DocElement; both setters are private.
 */
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro
{
	public class InfotypeChangeEventArgs
	{
		public string Infotype { get;  private set; }
		public DocElement Element { get;  private set; }
	}

}
