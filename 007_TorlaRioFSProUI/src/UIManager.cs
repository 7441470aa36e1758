using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SharePoint.Integration.UI;
using TorlaRio.Core;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI.Admin;
using TorlaRio.FSPro.UI.Dialogs;

namespace TorlaRio.FSPro.UI
{
    /// <summary>
    /// Opens the windows that the add-in asks for and keeps what the user entered in the last one,
    /// for GetLastUserInput. The window itself is kept as that input where it implements the
    /// UIData interface the caller reads back. Creating the manager touches no WPF type, so the
    /// add-in can create it at start-up; the windows are only made when a dialog is asked for.
    /// </summary>
    public class UIManager : IUIManager
    {
        private object _lastUserInput;

        /// <summary>
        /// True while one of the manager's dialogs is shown; the document model reads it as
        /// Constants.IsWindowOpen.
        /// </summary>
        public bool IsWindowOpen => Constants.IsWindowOpen;

        public T GetLastUserInput<T>()
        {
            return (T)_lastUserInput;
        }

        public bool LaunchUI(DialogName dlg)
        {
            return LaunchUI(dlg, null);
        }

        public bool LaunchUI(DialogName dlg, Func<object, object> callBack)
        {
            switch (dlg)
            {
                case DialogName.ImportSettings:
                    return Show(new ImportExportSettingsWindow());
                case DialogName.Styles:
                    return LaunchStyleManager(null, callBack);
                case DialogName.Table:
                    return Show(new TblManager2());
                case DialogName.Templates:
                    return Show(new Wizard());
                case DialogName.TitleNumbering:
                    return Show(new TitleNumbering());
                case DialogName.NetworkSettings:
                case DialogName.SharePointNetworkSettings:
                    return Show(new global::Core.UI.NetworkSettingsWindow());
                case DialogName.SharePointAuth:
                    return LaunchSharePointAuthWindow(true) != null;
                default:
                    // Publish needs the document's targets (LaunchPublisher); Settings and
                    // NewStyles have no window of their own.
                    throw new ArgumentOutOfRangeException(nameof(dlg), dlg, null);
            }
        }

        public bool LaunchUI(PopupName pop)
        {
            return LaunchUI(pop, null);
        }

        /// <summary>
        /// The parameter is the main title above the TSP table for TSPOptions, and the page count
        /// of the document for InsertTOC.
        /// </summary>
        public bool LaunchUI(PopupName pop, bool? considerPartAsMap, object param = null)
        {
            switch (pop)
            {
                case PopupName.License:
                    return Show(new TorlaRio.Core.UI.Dialogs.LicenseViewer());
                case PopupName.DeleteFeatures:
                    return Show(new DeleteFeatures());
                case PopupName.InsertTOC:
                    return LaunchInsertTOCWindow(param as int? ?? 0) != null;
                case PopupName.TSPOptions:
                    return Show(new UpdateTSPOptionsWindow(param as string, considerPartAsMap ?? false));
                case PopupName.XmlOptions:
                    return Show(new XmlOptions());
                case PopupName.LanguagePicker:
                    return Show(new LanguagePicker());
                default:
                    // InsertPicture, NewOverviewMap and UpdateFeatures have no window.
                    throw new ArgumentOutOfRangeException(nameof(pop), pop, null);
            }
        }

        public UIData.InsertTOC LaunchInsertTOCWindow(int pagesCount)
        {
            var wnd = new InsertTOCWindow(pagesCount);
            return Show(wnd) ? wnd : null;
        }

        public bool LaunchPublisher(bool advancedTemplate, string docName, ITargetManager targetManager, ITargetFilter targetFilter)
        {
            return Show(new Publisher(advancedTemplate, docName, targetManager, targetFilter));
        }

        public bool LaunchStyleManager(IFontSetHolder fontSetHolder)
        {
            return LaunchStyleManager(fontSetHolder, null);
        }

        /// <summary>
        /// The style manager saves what it changes itself; the input kept tells whether the list
        /// of style sets or the default style set changed meanwhile.
        /// </summary>
        private bool LaunchStyleManager(IFontSetHolder fontSetHolder, Func<object, object> styleNameCheck)
        {
            var before = new StyleInput();
            var result = Show(new StyleManager2020 { FontSetHolder = fontSetHolder, StyleNameCheckhandler = styleNameCheck });
            _lastUserInput = new StyleInput(before);
            return result;
        }

        /// <summary>
        /// The manager lists the saved units of the type; the units the user deletes there are
        /// deleted from the library.
        /// </summary>
        public bool LaunchReusableItemManager(ReusableItemType type)
        {
            return Show(new RibbonReusableUnitsWindow(SettingsManager.GetReusable(type), item =>
            {
                SettingsManager.DeleteReusable(new List<ReusableItem> { item });
                return true;
            }));
        }

        /// <summary>
        /// The name entered and the folder to save in, or null when the window was cancelled.
        /// </summary>
        public Tuple<string, string> LaunchFileInput(InputPurpose purpose, string input)
        {
            var wnd = new FileInput(purpose, input);
            return Show(wnd) ? Tuple.Create(wnd.InputText, wnd.CustomPath) : null;
        }

        /// <summary>
        /// Shows the technical-issue window: the product's version and date, and a report of a
        /// problem that can include a copy of the document named by the providers.
        /// </summary>
        public void ShowAbout(Func<string> fileNameProvider, Func<bool> savedProvider)
        {
            Show(new LogTechnicalIssue(fileNameProvider, savedProvider));
        }

        public bool LaunchSaveToSharePoint(Func<string> exportBlock, ReusableItemType reusableItemType, string title)
        {
            return Show(new SaveUnitWindow(exportBlock, reusableItemType, title));
        }

        public bool LaunchSearchInSharePoint(ReusableItemType? reusableItemType, Func<ReusableItemType, string, bool> insertUnit)
        {
            return Show(new SharePointSearchUnit(reusableItemType) { InsertUnit = insertUnit });
        }

        public SharePointAccountSettings LaunchSharePointAuthWindow(bool login)
        {
            var window = new SharePointLoginWindow(login);
            return Show(window) ? window.SharePointAccountSettings : null;
        }

        private bool Show(Window window)
        {
            _lastUserInput = window;
            Constants.IsWindowOpen = true;
            try
            {
                return UIMgr.InitAndShowDialogWithResult(window);
            }
            finally
            {
                Constants.IsWindowOpen = false;
            }
        }

        /// <summary>
        /// The style sets and the default style set as stored; made again after the style
        /// manager closes, it tells what changed.
        /// </summary>
        private class StyleInput : UIData.Style
        {
            private readonly string[] _names;
            private readonly string _default;

            public StyleInput()
            {
                _names = new FontSetManager().FontSets.Select(x => x.Location + "/" + x.Name).OrderBy(x => x).ToArray();
                _default = StoreHelper.ReadOrDefault<FSPro5Settings>().DefaultFontSetName;
            }

            public StyleInput(StyleInput before) : this()
            {
                ListHasChanged = !_names.SequenceEqual(before._names);
                DefaultHasChanged = _default != before._default;
            }

            public bool ListHasChanged { get; }

            public bool DefaultHasChanged { get; }
        }
    }
}
