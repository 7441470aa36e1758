namespace TorlaRio.FSPro.Misc
{
    /// <summary>
    /// A SharePoint keyword as the search window offers and selects it.
    /// </summary>
    public class SharePointTag
    {
        public string Text { get; set; }
    }
}
