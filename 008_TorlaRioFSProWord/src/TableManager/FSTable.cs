using System.Linq;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using Captions = TorlaRio.FSPro.Word.Elements.Table.Captions;

namespace TorlaRio.FSPro.Word.TableManager
{
    /// <summary>
    /// The layout of a content table to create: a header row (unless NoHeaderRow) over rows body
    /// rows of cols columns. coldist holds the column widths in percent of the table width, and
    /// the table is tagged with InfoType and TableType.
    /// </summary>
    public abstract class FSTable
    {
        public int rows = 1;
        public int cols;
        public float[] coldist;
        public string[] headers;
        public InfoType InfoType;
        public TableType TableType;
        public bool NoHeaderRow;

        protected FSTable(TableType tableType, InfoType infoType, float[] coldist, params string[] headers)
        {
            TableType = tableType;
            InfoType = infoType;
            this.coldist = coldist;
            cols = coldist.Length;
            this.headers = headers;
            NoHeaderRow = headers.Length == 0;
        }
    }

    public class StepActionTable : FSTable
    {
        public StepActionTable() : base(TableType.StepAction, InfoType.Procedure, new[] { 15f, 85f }, Captions.Step, Captions.Action) { }
    }

    public class IfThen : FSTable
    {
        public IfThen() : base(TableType.IfThen, InfoType.Procedure, new[] { 50f, 50f }, Captions.If, Captions.Then) { }
    }

    public class PartFunction : FSTable
    {
        public PartFunction() : base(TableType.PartFunction, InfoType.Structure, new[] { 30f, 70f }, Captions.Part, Captions.Function) { }
    }

    public class PartDescription : FSTable
    {
        public PartDescription() : base(TableType.PartDescription, InfoType.Structure, new[] { 30f, 70f }, Captions.Part, Captions.Description) { }
    }

    public class StageDescription : FSTable
    {
        public StageDescription() : base(TableType.StageDescription, InfoType.Process, new[] { 15f, 85f }, Captions.Stage, Captions.Description) { }
    }

    public class WhenThen : FSTable
    {
        public WhenThen() : base(TableType.WhenThen, InfoType.Process, new[] { 50f, 50f }, Captions.When, Captions.Then) { }
    }

    public class TopicSeePage : FSTable
    {
        public TopicSeePage() : base(TableType.TopicSeePage, InfoType.Undefined, new[] { 80f, 20f }, Captions.Topic, Captions.SeePage) { }
    }

    public class TwoCol : FSTable
    {
        public TwoCol() : base(TableType.Blank, InfoType.Undefined, new[] { 50f, 50f }) { }
    }

    public class ThreeCol : FSTable
    {
        public ThreeCol() : base(TableType.Blank, InfoType.Undefined, new[] { 100f / 3, 100f / 3, 100f / 3 }) { }
    }

    public class FourCol : FSTable
    {
        public FourCol() : base(TableType.Blank, InfoType.Undefined, new[] { 25f, 25f, 25f, 25f }) { }
    }

    /// <summary>
    /// Four columns for an oversized block row, which runs under the block label as well.
    /// </summary>
    public class OversizeCol : FSTable
    {
        public OversizeCol() : base(TableType.Oversized, InfoType.Undefined, new[] { 25f, 25f, 25f, 25f }) { }
    }

    /// <summary>
    /// A user-defined table from the table manager: its columns' captions and widths, where a
    /// stretch column takes an equal share of what the fixed widths leave.
    /// </summary>
    public class CustomTable : FSTable
    {
        public CustomTable(FSProTable table)
            : base(TableType.Custom, InfoType.Undefined,
                   table.Columns.Select(c => (float)(c.IsStretch ? table.StretchPercent() : c.Width)).ToArray(),
                   table.NoHeaderRow ? new string[0] : table.Columns.Select(c => c.TranslatedCaption).ToArray())
        {
            rows = table.NumberOfRows > 0 ? table.NumberOfRows : 1;
        }
    }
}
