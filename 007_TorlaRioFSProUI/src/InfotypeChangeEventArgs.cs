/*
 * Carries an infotype string and the document element it applies to; both are fixed at
 * construction and read-only afterwards.
 */
#region Using directives


#endregion

namespace TorlaRio.FSPro.UI
{
    public class InfotypeChangeEventArgs
    {
        public InfotypeChangeEventArgs(string infotype, Store.DocElement element)
        {
            Infotype = infotype;
            Element = element;
        }

        public string Infotype { get; private set; }
        public Store.DocElement Element { get; private set; }
    }
}
