/*
 * Enumerates six collapse choices, each given a menu caption by CollapseTypeToMenuHeaderConverter.
 */
namespace TorlaRio.FSPro.TargetManagerOutline
{
    public enum CollapseType
    {
        ShowAll,
        CollapseToBlock,
        CollapseToMap,
        CollapseToSection,
        CollapseToChapter,
        CollapseToPart
    }
}
