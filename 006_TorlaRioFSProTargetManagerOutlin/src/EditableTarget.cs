using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// A row of the target manager: edits go to Copy, and Commit writes the copied name and colour
    /// back into the original target. A new target has no copy and is edited in place.
    /// </summary>
    public class EditableTarget : EditableObject<Target>
    {
        /// <summary>
        /// True while the copy's name or colour differs from the original's. The colour is
        /// compared and copied as its text, which holds the same value without loading WPF.
        /// </summary>
        public bool Dirty => Copy != null && (Copy.Name != Original.Name || Copy.ColorRGB != Original.ColorRGB);

        protected override void OnCommit()
        {
            Original.Name = Copy.Name;
            Original.ColorRGB = Copy.ColorRGB;
        }
    }
}
