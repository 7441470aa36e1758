namespace TorlaRio.FSPro.Enums.UserInput
{
	/// <summary>
	/// Choices the user makes in the input windows; the values are only compared, never numbered.
	/// </summary>
	public enum TitleLevel
	{
		Publication,
		Part,
		Chapter,
		Section,
		Map,
		Title,
		Level1,
		Level2,
		Level3
	}

	public enum TitleType
	{
		PartTitle,
		ChapterTitle,
		SectionTitle,
		MapTitle,
		SameAsMap
	}

	public enum DocLocation
	{
		AfterLastParagraph,
		OnTopOfFirstPageBreakAfter,
		AssignHeading
	}

	public enum DeletionElement
	{
	}

	public enum DeletionContinues
	{
	}

	public enum UpdateFeature
	{
	}
}
