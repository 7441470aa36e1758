using System;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>Specifies how collections are accessed in current code block.</summary>
    [Flags]
    public enum CollectionAccessType
    {
        /// <summary>No collection access.</summary>
        None = 0,

        /// <summary>Enumerating through collection.</summary>
        Read = 1,

        /// <summary>Modifying existing collection content.</summary>
        ModifyExistingContent = 2,

        /// <summary>
        /// 6 is ModifyExistingContent (2) plus bit 4, which has no named member here.
        /// </summary>
        UpdatedContent = 6
    }
}
