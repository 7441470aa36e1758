using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.Word
{
    public static class DlgMessages
    {
        private const string KeyPrefix = "DialogMessages.FSPro.Word.";

        private static DialogMsg Create(string name, string text, string caption, DialogMsg.ButtonType btn, DialogMsg.IconType icon)
        {
            return TranslationHelper.AddConstant(new DialogMsg(KeyPrefix + name, text, caption, btn, icon));
        }

        public static readonly DialogMsg
         FeatureNotImplemented = Create("FeatureNotImplemented", "Feature not yet implemented!", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         CannotPublish_Errors = Create("CannotPublish_Errors", "Your FS Pro document cannot be published yet because it contains validation errors. Please check the outline pane, fix the validation errors, and retry publishing the document.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CannotPublish_Empty = Create("CannotPublish_Empty", "Your FS Pro document cannot be published because it is empty. Please add content and retry publishing the document.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         DocumentMustBeSavedToPublish = Create("DocumentMustBeSavedToPublish", "Please save your document before publishing it", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         Converted = Create("Converted", "Document successfully converted to {0}.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         ErrorOccurred = Create("ErrorOccurred", "Error Occurred in '{1}'{0}Message: {2}{0}{0}Do you want to mail us the details?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Error),
         ErrorOccurredNoMail = Create("ErrorOccurredNoMail", "Error Occurred in '{1}'{0}Message: {2}{0}{0}Contact your system administrator if the problem persists.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error),
         MustBeIn = Create("MustBeIn", "Cursor must be in an FS Pro '{0}' for this function.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         MustNotBeReadonlyOpen = Create("MustNotBeReadonlyOpen", "{0} cannot open a document that is readonly.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         MustNotBeReadonlyAttach = Create("MustNotBeReadonlyAttach", "{0} cannot be attached to a document that is readonly.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         MustNotBeReadonlyConvert = Create("MustNotBeReadonlyConvert", "{0} cannot convert a document that is readonly.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CantInsertMap = Create("CantInsertMap", "Cannot insert a Map Title inside a Block or Table.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CantInsertTable = Create("CantInsertTable", "Cannot insert a Table outside a Block.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CantInsertVideo = Create("CantInsertVideo", "Cannot insert a video outside a Block.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CantInsertPicture = Create("CantInsertPicture", "Cannot insert an image outside a Block.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         PublishSuccess = Create("PublishSuccess", "Document published successfully.", "Publish", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         UpdateLegacy = Create("UpdateLegacy", "This document was saved in an older version of FS Pro. You must convert it to use it in {0}. Do you want to do so now?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Info),
         UpdateFailed = Create("UpdateFailed", "Document conversion failed. Do you want to see the errors?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Error),
         ConversionFailedButWillBeAttached = Create("ConversionFailedButWillBeAttached", "FS Pro was unable to completely convert your document. However, you will be able to work on your document in FS Pro 2013 with some limitations. Do you want to see the errors?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Error),
         NotInRange = Create("NotInRange", "Current selection not in a element range.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         MapCannotBeDeletedDueToRange = Create("MapCannotBeDeletedDueToRange", "You cannot delete this Map because it does not have the style Heading 4, Map Title.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         NumberingError = Create("NumberingError", "Numbering can only be applied to Tables.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error),
         CantContinueBlock = Create("CantContinueBlock", "Cannot continue Block. Your cursor is not currently in a block.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Error),
         TOCExists = Create("TOCExists", "A TOC already exists. Did you mean to update it? Click No to add another one.", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Info),
         NotaTSPTable = Create("NotaTSPTable", "Your cursor must be inside a Topic/See Page table to use this feature.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         TSPTableContinued = Create("TSPTableContinued", "Your Topic/See Page table has been continued to the next page. Please remove the continue before updating the table again.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         CantCreateTSPTable = Create("CantCreateTSPTable", "Cannnot create Topic/See Page table. Your cursor is currently in a content table.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         AbouttoRemoveContinue = Create("AbouttoRemoveContinue", "Document contains {0} continue maps. Do you want remove all?.", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question),
         CursorMustbeInsideStepAction = Create("CursorMustbeInsideStepAction", "The cursor must be inside a Step/Action or Stage/Description table.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         MustCloseBeforeAttach = Create("MustCloseBeforeAttach", "Please close this document and reopen it before attaching FS Pro 2013", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CouldNotAddShortcuts = Create("CouldNotAddShortcuts", "Shortcut keys could not be enabled. If the problems persists, the Shortcut.dotm can be placed in 'Application Data\\Microsoft\\Word\\STARTUP\\'", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         ShortcutsNotAvailable = Create("ShortcutsNotAvailable", "Shortcut keys could not be enabled. there will be no shortcuts available.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         OperationNotAllowedInStaging = Create("OperationNotAllowedInStaging", "Operation not allowed in Staging","FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         CannotBeSavedAsReusableOverviewMap = Create("CannotBeSavedAsReusableOverviewMap", "The cursor is not positioned inside an Overview Map you want to save.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         NoPropertyFields = Create("NoPropertyFields", "There are no property fields in the document.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         CannotBeSavedAsReusableBlock = Create("CannotBeSavedAsReusableBlock", "The cursor is not positioned inside an Overview Map you want to save.", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Info),
         BadReusableBlock = Create("BadReusableBlock", "What you try to insert is not a block. Would you like to insert it?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Exclamation),
         BadReusableMap = Create("BadReusableMap", "What you try to insert is not a map. Would you like to insert it?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Exclamation),
         BadReusablePart = Create("BadReusablePart", "What you try to insert is not a part. Would you like to insert it?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Exclamation),
         BadReusableSection = Create("BadReusableSection", "What you try to insert is not a section. Would you like to insert it?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Exclamation),
         BadReusableChapter = Create("BadReusableChapter", "What you try to insert is not a chapter. Would you like to insert it?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Exclamation),
         DeleteElementError = Create("DeleteElementError", "Couldn't remove element", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation),
         UnsupportedImagesWarning = Create("UnsupportedImagesWarning", "Warning! Your document contains images that are not supported in a publication. Please note only .JPG/.JPEG and .PNG files are supported. Do you want continue process?", "FS Pro", DialogMsg.ButtonType.YesNo, DialogMsg.IconType.Question),
         CorruptLocalTargetsFile = Create("CorruptLocalTargetsFile", "Warning! Local targets file is corrupt. Its data will be overwritten", "FS Pro", DialogMsg.ButtonType.OK, DialogMsg.IconType.Exclamation);
    }
}
