namespace TorlaRio.FSPro.Enums
{
	public enum ElementType
	{
		Part,
		Chapter,
		Section,
		Map,
		Block,
		Undefined,
		Table
	}

	public enum HAlignment
	{
		Left,
		Center,
		Right
	}

	public enum Headings
	{
		PublicationTitle,
		PartTitle,
		ChapterTitle,
		SectionTitle,
		MapTitle,
		BlockLabel,
		MapTitleContinued,
		None,
		Document,
		Element,
		Topic,
		Toc,
		Toc1,
		Toc2,
		Toc3,
		ContentTable,
		MapAndBlockPM,
		ungov,
		// Names the newer code uses for the headings above
		Part = PartTitle,
		Chapter = ChapterTitle,
		Section = SectionTitle,
		Map = MapTitle,
		Block = BlockLabel
	}

	/// <summary>
	/// Undefined is first, so a default value of this enum is Undefined; CategoryAll covers every
	/// category.
	/// </summary>
	public enum InfoType
	{
		Undefined,
		Procedure,
		Process,
		Principle,
		Concept,
		Structure,
		Fact,
		CategoryA,
		CategoryB,
		CategoryC,
		CategoryD,
		CategoryAll,
		Below,
		Tce,
		CaseTopic,
		// Names the newer code uses for the types above
		None = Undefined,
		Unknown = Undefined,
		Body = Undefined,
		Unstructured = Undefined,
		InformationType_None = Undefined,
		Important = Fact
	}

	public enum MeasureUnit
	{
		Inches,
		Centimeters,
		Points,
		Inch = Inches
	}

	public enum ReusableItemType
	{
		Map,
		Block,
		Section,
		Chapter,
		Part,
		// Names the newer code uses for the types above
		MapSection = Section,
		MapChapter = Chapter,
		MapPart = Part,
		Module = Block
	}

	public enum SettingName
	{
		ApplicationSettings,
		CustomTables,
		CustomStylesets,
		CustomTemplates,
		CustomStylesheets,
		ReusableMaps,
		ReusableBlocks,
		ReusableSections,
		ReusableChapters,
		ReusableParts,
		// Names the newer code uses for the settings above
		Maps = ReusableMaps,
		Blocks = ReusableBlocks,
		Tables = CustomTables,
		StyleSets = CustomStylesets,
		FontManager = CustomStylesets
	}

	/// <summary>
	/// Undefined is first, so a default value of this enum is Undefined.
	/// </summary>
	public enum TableType
	{
		Undefined,
		IfThen,
		PartDescription,
		PartFunction,
		StageDescription,
		StepAction,
		TopicSeePage,
		WhenThen,
		Embedded,
		Blank,
		Oversized,
		Custom,
		Block,
		CaseTopic,
		Comparison,
		Definition,
		TableStackableComponent,
		TimingSequenceTableItem,
		// Names the newer code uses for the types above
		None = Undefined,
		Normal = Undefined,
		TopicSeepage = TopicSeePage,
		TSPTable = TopicSeePage,
		CustomTable = Custom
	}

	public enum VAlignment
	{
		Top,
		Middle,
		Bottom
	}
}
