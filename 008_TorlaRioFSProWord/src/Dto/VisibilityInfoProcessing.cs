/*
 * Groups an array of visibility entries with a list of further entry arrays.
 */
using System.Collections.Generic;

namespace TorlaRio.FSPro.Word.Dto
{
    public class VisibilityInfoProcessing
    {
        public VisibilityInfoProcessing()
        {
            // Only this list starts empty, so callers can add to it at once; VisibilityInfos stays
            // null until set.
            MapContinuedVisibilityInfos = new List<VisibilityInfo[]>();
        }
        public VisibilityInfo[] VisibilityInfos { get; set; }
        public List<VisibilityInfo[]> MapContinuedVisibilityInfos { get; set; }
    }
}
