/*
 * Names the program's dialogs and popups and declares the UI entry points that open them. These
 * include the SharePoint save, search and sign-in windows and the TOC insertion window.
 * IStyleProvider lists the available fonts and maps strings to FontSet style types.
 */
using System;

namespace TorlaRio.FSPro
{
	public enum DialogName
	{
		/// <summary>
		/// DialogName and PopupName both count from 0, so their values overlap; the LaunchUI
		/// overloads tell them apart by type.
		/// </summary>
		ImportSettings = 0,
		Publish,
		Settings,
		Styles,
		Table,
        Templates,
		TitleNumbering,
		NewStyles,
		SharePointAuth,
		SharePointNetworkSettings,
		NetworkSettings
	}

    public interface IUIManager
    {
        bool IsWindowOpen { get; }
        bool LaunchSaveToSharePoint(Func<string> exportBlock, Enums.ReusableItemType reusableItemType, string title);
        bool LaunchSearchInSharePoint(Enums.ReusableItemType? reusableItemType, Func<Enums.ReusableItemType, string, bool> insertUnit);
        Store.SharePointAccountSettings LaunchSharePointAuthWindow(bool login);
        bool LaunchUI(DialogName dlg);
        bool LaunchUI(DialogName dlg, Func<object, object> callBack);
        bool LaunchUI(PopupName pop);
        bool LaunchUI(PopupName pop, bool? considerPartAsMap, object param = null);
        Store.UIData.InsertTOC LaunchInsertTOCWindow(int pagesCount);
        T GetLastUserInput<T>();
    }

    public enum PopupName
	{
		License = 0,
        InsertPicture,
        DeleteFeatures,
        NewOverviewMap,
        InsertTOC,
        UpdateFeatures,
        TSPOptions,
        XmlOptions,
        LanguagePicker
	}

	public interface IStyleProvider
	{
		System.Collections.Generic.List<string> GetAvailableFonts();
		System.Collections.Generic.Dictionary<string, Store.FontSet.StyleType> MapBuiltinStyleTypes();
	}
}
