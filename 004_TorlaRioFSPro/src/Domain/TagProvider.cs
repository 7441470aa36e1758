/*
 * Builds new table tags: it maps a table type to an info category and passes both, with the stored
 * bookmark prefix and an index of 0, to Tagger.GetNewTableTag.
 */
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Domain
{
    public class TagProvider : TorlaRio.FSPro.Converters.OpenXmlConvertor.ITagProvider
    {
        private string _bookmarkPrefix;

        public TagProvider() : this("_fs_") { }

        public TagProvider(string bookmarkPrefix)
        {
            _bookmarkPrefix = bookmarkPrefix;
        }

        public string CreateNewTag(TableType tableType)
        {
            // The index is always 0 here, so tags made through this provider differ only in their
            // random id, info type and table type.
            return Tagger.GetNewTableTag(_bookmarkPrefix, GetInfoType(tableType), tableType, 0);
        }

        /// <summary>
        /// Step/action and if/then tables map to Procedure, when/then and stage tables to Process,
        /// and part tables to Structure; any other table type falls to Undefined.
        /// </summary>
        private InfoType GetInfoType(TableType tableType)
        {
            switch (tableType)
            {
                case TableType.StepAction:
                case TableType.IfThen:
                    return InfoType.Procedure;

                case TableType.WhenThen:
                case TableType.StageDescription:
                    return InfoType.Process;

                case TableType.PartDescription:
                case TableType.PartFunction:
                    return InfoType.Structure;

                default:
                    return InfoType.Undefined;
            }
        }
    }
}
