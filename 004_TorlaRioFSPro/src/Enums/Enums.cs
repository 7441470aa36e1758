/*
 * Enumerations shared across the program for element kinds, alignment, heading levels, info types,
 * units, reusable items, setting names and table types. Members take their values by position, so
 * inserting one mid-list shifts the value of every later member.
 */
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
		Topic,
		ungov
	}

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
		CaseTopic
	}

	public enum MeasureUnit
	{
		Inches,
		Centimeters,
		Points
	}

	public enum ReusableItemType
	{
		Map,
		Block,
		Section,
		Chapter,
		Part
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
		ReusableParts
	}

	public enum TableType
	{
		Undefined,
		/// <summary>
		/// IfThen through WhenThen are the seven types TableConversionHelper recognises by header
		/// text.
		/// </summary>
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
		Definition
	}

	public enum VAlignment
	{
		Top,
		Middle,
		Bottom
	}
}
