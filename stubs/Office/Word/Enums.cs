// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the enums the add-in uses, with Word's numbers.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Each enum here lists only some of Word's members; a member that is not listed can still be
    /// passed by casting its number to the enum.
    /// </summary>
    public enum WdUnits { wdCharacter = 1, wdWord = 2, wdSentence = 3, wdParagraph = 4, wdLine = 5, wdCell = 12 }
    public enum WdInformation { wdActiveEndSectionNumber = 2, wdActiveEndPageNumber = 3, wdWithInTable = 12, wdStartOfRangeRowNumber = 13, wdStartOfRangeColumnNumber = 16, wdAtEndOfRowMarker = 31 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdLanguageID { wdDanish = 1030, wdGerman = 1031, wdEnglishUS = 1033, wdSpanish = 1034, wdFrench = 1036, wdItalian = 1040, wdJapanese = 1041, wdDutch = 1043, wdTurkish = 1055, wdEnglishUK = 2057, wdFrenchCanadian = 3084 }
    public enum WdBuiltinStyle
    {
        wdStyleNormal = -1, wdStyleHeading1 = -2, wdStyleHeading2 = -3, wdStyleHeading3 = -4, wdStyleHeading4 = -5, wdStyleHeading5 = -6, wdStyleHeading6 = -7,
        wdStyleTOC1 = -20, wdStyleTOC2 = -21, wdStyleTOC3 = -22, wdStyleTOC4 = -23, wdStyleTOC5 = -24,
        wdStyleHeader = -32, wdStyleFooter = -33, wdStyleCaption = -35, wdStyleBlockQuotation = -85, wdStyleHyperlink = -86
    }
    public enum WdColor { wdColorAutomatic = -16777216, wdColorWhite = 16777215 }
    public enum WdBuiltInProperty
    {
        wdPropertyTitle = 1, wdPropertySubject = 2, wdPropertyAuthor = 3, wdPropertyKeywords = 4, wdPropertyComments = 5, wdPropertyTemplate = 6,
        wdPropertyCategory = 18, wdPropertyManager = 20, wdPropertyCompany = 21, wdPropertyHyperlinkBase = 29
    }
    public enum WdFieldType { wdFieldTitle = 15, wdFieldSubject = 16, wdFieldAuthor = 17, wdFieldKeyWord = 18, wdFieldComments = 19, wdFieldPage = 33, wdFieldStyleRef = 63, wdFieldDocProperty = 85 }
    public enum WdListNumberStyle
    {
        wdListNumberStyleArabic = 0, wdListNumberStyleUppercaseRoman = 1, wdListNumberStyleLowercaseRoman = 2, wdListNumberStyleUppercaseLetter = 3,
        wdListNumberStyleLowercaseLetter = 4, wdListNumberStyleOrdinal = 5, wdListNumberStyleOrdinalText = 7, wdListNumberStyleGBNum1 = 26, wdListNumberStyleNone = 255
    }
    public enum WdSaveFormat { wdFormatXML = 11, wdFormatXMLDocument = 12, wdFormatDocumentDefault = 16 }
    public enum WdBorderType { wdBorderTop = -1, wdBorderLeft = -2, wdBorderBottom = -3, wdBorderRight = -4 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2, wdAlignParagraphJustify = 3 }
    public enum WdGoToItem { wdGoToPage = 1 }
    public enum WdGoToDirection { wdGoToLast = -1, wdGoToFirst = 1, wdGoToNext = 2 }
    public enum WdLineStyle { wdLineStyleNone = 0, wdLineStyleSingle = 1, wdLineStyleDot = 2, wdLineStyleDashSmallGap = 3 }
    public enum WdLineWidth
    {
        wdLineWidth025pt = 2, wdLineWidth050pt = 4, wdLineWidth075pt = 6, wdLineWidth100pt = 8, wdLineWidth150pt = 12,
        wdLineWidth225pt = 18, wdLineWidth300pt = 24, wdLineWidth450pt = 36, wdLineWidth600pt = 48
    }
    public enum WdProtectionType { wdNoProtection = -1 }
    public enum WdStyleType { wdStyleTypeParagraph = 1, wdStyleTypeCharacter = 2, wdStyleTypeTable = 3, wdStyleTypeList = 4, wdStyleTypeLinked = 6 }
    public enum WdCursorType { wdCursorWait = 0, wdCursorNormal = 2 }
    public enum WdAutoFitBehavior { wdAutoFitFixed = 0, wdAutoFitWindow = 2 }
    public enum WdMeasurementUnits { wdInches = 0, wdCentimeters = 1, wdMillimeters = 2, wdPoints = 3, wdPicas = 4 }
    public enum WdPageNumberStyle { wdPageNumberStyleUppercaseRoman = 1, wdPageNumberStyleLowercaseRoman = 2, wdPageNumberStyleUppercaseLetter = 3, wdPageNumberStyleLowercaseLetter = 4 }
    public enum WdSelectionType { wdSelectionIP = 1, wdSelectionNormal = 2, wdSelectionShape = 8 }
    public enum WdStatistic { wdStatisticLines = 1, wdStatisticPages = 2 }
    public enum WdLineSpacing { wdLineSpaceSingle = 0, wdLineSpace1pt5 = 1, wdLineSpaceDouble = 2, wdLineSpaceExactly = 4 }
    public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1, wdHeaderFooterFirstPage = 2, wdHeaderFooterEvenPages = 3 }
    public enum WdPreferredWidthType { wdPreferredWidthAuto = 1, wdPreferredWidthPercent = 2, wdPreferredWidthPoints = 3 }
    public enum WdMovementType { wdMove = 0, wdExtend = 1 }
    public enum WdDefaultFilePath { wdUserTemplatesPath = 2 }
    public enum WdListLevelAlignment { wdListLevelAlignLeft = 0, wdListLevelAlignRight = 2 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineSingle = 1 }
    public enum WdRevisionsMarkup { wdRevisionsMarkupSimple = 1, wdRevisionsMarkupAll = 2 }
    public enum WdViewType { wdNormalView = 1, wdPrintView = 3 }
    public enum WdConstants { wdUndefined = 9999999 }
    public enum WdSeekView { wdSeekCurrentPageHeader = 9, wdSeekCurrentPageFooter = 10 }
    public enum WdBreakType { wdPageBreak = 7 }
    public enum WdListType { wdListNoNumbering = 0, wdListSimpleNumbering = 3, wdListOutlineNumbering = 4 }
    public enum WdRowHeightRule { wdRowHeightAuto = 0 }
    public enum WdRulerStyle { wdAdjustNone = 0 }
    public enum WdTrailingCharacter { wdTrailingNone = 2 }
    public enum WdSaveOptions { wdDoNotSaveChanges = 0 }
    public enum WdKeyCategory { wdKeyCategoryCommand = 1 }
    public enum WdListApplyTo { wdListApplyToWholeList = 0 }
    /// <summary>
    /// WdRelativeHorizontalPosition, WdRelativeVerticalPosition, WdOrientation and WdPaperSize have
    /// no members in this stub, unlike Word, where WdOrientation has wdOrientPortrait 0 and
    /// wdOrientLandscape 1; here only cast numbers give them values.
    /// </summary>
    public enum WdRelativeHorizontalPosition { }
    public enum WdRelativeVerticalPosition { }
    public enum WdOrientation { }
    public enum WdPaperSize { }
    public enum WdKey
    {
        wdKey1 = 49, wdKey2 = 50, wdKey3 = 51, wdKey4 = 52, wdKey5 = 53, wdKey6 = 54,
        wdKeyA = 65, wdKeyB = 66, wdKeyC = 67, wdKeyD = 68, wdKeyF = 70, wdKeyH = 72, wdKeyL = 76, wdKeyM = 77, wdKeyN = 78, wdKeyO = 79,
        wdKeyP = 80, wdKeyR = 82, wdKeyS = 83, wdKeyT = 84, wdKeyU = 85, wdKeyZ = 90,
        wdKeyNumeric1 = 97, wdKeyNumeric2 = 98, wdKeyNumeric3 = 99, wdKeyF1 = 112, wdKeyShift = 256, wdKeyControl = 512, wdKeyAlt = 1024
    }
}
