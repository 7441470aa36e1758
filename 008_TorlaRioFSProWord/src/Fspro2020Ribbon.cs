/*
 * Serves as the COM-visible ribbon callback object for the Word add-in. Office loads the ribbon
 * XML from GetCustomUI, then calls the methods named in that XML to ask for labels, images,
 * visibility and enabled state, and to report clicks. Nearly every callback forwards to the single
 * RibbonHandler created in the constructor. This class itself holds the image cache, the template
 * gallery, the custom-template list and the standard and custom table menus. Ribbon_Load must run
 * first: it fills those caches, marks the ribbon as loaded, keeps the IRibbonUI for later
 * invalidation and starts a two-second timer that copies Word's Show All state into the active
 * pane.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using Ionic.Zip;
using TorlaRio.Core;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.Validations;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.FSPro.Word.Elements;
using TorlaRio.FSPro.Word.Helpers;
using TorlaRio.Update;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using MessageBox = System.Windows.MessageBox;

namespace TorlaRio.FSPro.Word
{
    /// <summary>
    /// Office calls the callbacks named in the ribbon XML by name through COM, so this class and
    /// its public methods must be visible to COM for Office to find them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Fspro2020Ribbon : IFSProRibbon, IStyleProvider, IUpdaterUI, IRibbonExtensibility
    {
        #region Private Fields

        /// <summary>
        /// Every forwarding callback in this class goes through this one handler instance, so it
        /// must exist before Office calls anything; the constructor creates it.
        /// </summary>
        private RibbonHandler _ribbonHandler;
        /// <summary>
        /// The field is static, so it holds the timer of whichever instance was constructed last.
        /// It is created in the constructor but does not tick until Ribbon_Load starts it.
        /// </summary>
        private static DispatcherTimer _ribbonTimer;
        /// <summary>
        /// Set only in Ribbon_Load. BtnLicense_Click uses it to invalidate the whole ribbon, which
        /// is why that handler needs Ribbon_Load to have run.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Template used by BtnNewDocument_Click. It is filled together with _templateImages, by
        /// LoadTemplateImages and again after a language change.
        /// </summary>
        private TemplateDocument _templateNewDoc;
        /// <summary>
        /// Names of the non-builtin templates returned by SettingsManager. It stays null until
        /// LoadCustomTemplates runs; while it is null, GetEnable does not special-case the custom
        /// template menu.
        /// </summary>
        private List<string> _customWizards;
        /// <summary>
        /// Becomes true at the end of Ribbon_Load. SetupRibbonMode does nothing until then, so mode
        /// changes requested before the ribbon exists are ignored.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Only table types in this list appear in the standard table menu built by
        /// GetStandardTables; any other type returned by SettingsManager.GetTables is filtered out
        /// there.
        /// </summary>
        private readonly List<FSProTable.TableType> _allowedStandardTables = new List<FSProTable.TableType>
                                                                            {
                                                                                FSProTable.TableType.TwoColumn,
                                                                                FSProTable.TableType.ThreeColumn,
                                                                                FSProTable.TableType.FourColumn
                                                                            };

        /// <summary>
        /// For these control ids, GetEnable returns the attach-menu state alone, without also
        /// requiring the active document to be attached.
        /// </summary>
        private static HashSet<string> _controlsThatNeedDocument = new HashSet<string>
        {
            "BtnOverviewMapBig",
            "BtnMap__btn"
        };

        /// <summary>
        /// For these control ids, GetEnable requires both the attach-menu state and
        /// DocManager.Active.IsAttached, so they stay disabled for documents that are not attached.
        /// </summary>
        private static HashSet<string> _controlsThatNeedAttachment = new HashSet<string>
        {
            "btnSaveMapReusable",
            "btnDeleteMap",
            "btnCustomProperties"
        };

        #endregion

        #region Ribbon initial

        /// <summary>
        /// Only prepares the handler and the timer. Ribbon callbacks can arrive once Office has
        /// this object, but the caches they read are filled later by Ribbon_Load.
        /// </summary>
        public Fspro2020Ribbon()
        {
            _ribbonHandler = new RibbonHandler() {ImplicitAttach = true};
            // A TimeSpan of 0 hours, 0 minutes and 2 seconds, so the tick handler runs every two
            // seconds on the dispatcher of the creating thread once started.
            _ribbonTimer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 2)};
            _ribbonTimer.Tick += RibbonTimerOnTick;
        }

        /// <summary>
        /// Runs every two seconds. It copies Word's Show All view flag into the active pane and
        /// runs the outline highlighter's deferred initialization once it reports that it is
        /// needed.
        /// </summary>
        private void RibbonTimerOnTick(object sender, EventArgs e)
        {
            // The empty catch swallows any exception from Word or the pane, so a failing tick
            // leaves nothing changed and the next tick tries again.
            try
            {
                var doc = Globals.GetActiveDocument();
                // With no active document there is no view to read, so the tick returns without
                // touching the pane.
                if (doc == null) return;

                var view = doc.ActiveWindow.View;
                if (view == null) return;

                // Keeps the pane's ShowAllEnabled equal to the view's ShowAll. If the user toggles
                // Show All in Word, the pane follows within about two seconds.
                DocManager.Active.Pane.ShowAllEnabled = view.ShowAll;

                // Initialization happens here, inside the periodic tick, instead of at load, so it
                // runs whenever the highlighter reports it is needed, even if that becomes true
                // only later.
                if (VisibleOutlineElementHighlighter.NeedToInitialize)
                    VisibleOutlineElementHighlighter.Initialize();
            }
            catch { }
        }


        public void ActivateTab(string tabId)
        {
            _ribbonHandler.ActivateTab(tabId);
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Ignores ribbonID and returns the same embedded XML resource for every ribbon Office asks
        /// about. All callback names used by this class come from that XML.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            return RibbonHandler.GetResourceText("TorlaRio.FSPro.Word.Ribbon2020.xml");
        }

        #endregion



        /// <summary>
        /// Called by Office once the XML from GetCustomUI is loaded. The order matters: the images
        /// and templates must be cached before _loaded is set and the timer starts, because the
        /// getters and the timer read that state.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            _ribbonHandler.Ribbon_LoadBase(ribbonUI);

            // 0.0 создание нового меню. получение шаблонов.
            var imagesFolder = StoreRegistry.FolderOf(StoreLocation.Roaming, "Images");

            // Caches every .png in the roaming Images folder under its file name without
            // extension, so GetImage can serve these before asking the handler.
            LoadImages("", imagesFolder, "*.png");

            // Must run before the template gallery is shown, since GetTemplateItemImageCount and
            // BtnNewDocument_Click read what this call stores.
            LoadTemplateImages();

            // Fills _customWizards so GetEnable and GetCustomTemplates can work with the custom
            // template menu from the first time they are queried.
            LoadCustomTemplates();

            _loaded = true;
            _ribbon = ribbonUI;

            // The tick handler reads the active document and pane, so it is started only after the
            // handler has been given the ribbon.
            _ribbonTimer.Start();

            //Fix для tutorial.docx - теги отображаются даже без Show All
            DocState.CheckTextVisibility();
        }

        public void SetMessage(string message)
        {
            ((IUpdaterUI)_ribbonHandler).SetMessage(message);
        }

        /// <summary>
        /// The guard stops mode setup from reaching the handler before Ribbon_Load has filled the
        /// caches and stored the ribbon.
        /// </summary>
        public void SetupRibbonMode()
        {
            if(!_loaded) return;
            ((IFSProRibbon)_ribbonHandler).SetupRibbonMode();
        }

        public void UpdateStyleDisplay(string style)
        {
            ((IFSProRibbon)_ribbonHandler).UpdateStyleDisplay(style);
        }

        public void DisableByContext(Context ctx)
        {
            ((IFSProRibbon)_ribbonHandler).DisableByContext(ctx);
        }

        public void SetHasDocuments(bool yes)
        {
            ((IFSProRibbon)_ribbonHandler).SetHasDocuments(yes);
        }

        public void SetStyleButtons(Selection sel)
        {
            ((IFSProRibbon)_ribbonHandler).SetStyleButtons(sel);
        }

        public void SetOutlineClosed()
        {
            ((IFSProRibbon)_ribbonHandler).SetOutlineClosed();
        }

        public bool IsAssistedMode
        {
            get
            {
                return ((IFSProRibbon)_ribbonHandler).IsAssistedMode;
            }
        }

        #endregion

        #region Главное меню

        /// <summary>
        /// Passes the editing context to the handler, which decides which controls change state for
        /// it.
        /// </summary>
        public void UpdateState(Context ctx)
        {
            _ribbonHandler.UpdateState(ctx);
        }

        public void TabPressed(IRibbonControl ctrl,
            ref bool cancelDefault)
        {
            _ribbonHandler.TabPressed(ctrl, ref cancelDefault);
        }

        /// <summary>
        /// Получить изображение
        /// </summary>
        /// <param name="imageId">Имя изображения из properties.resources</param>
        /// <returns>Изображение Office</returns>
        public stdole.IPictureDisp GetImage(string imageId)
        {
            // The key "languages" is resolved to the current language's image key first. For
            // example, if the handler returns a key that names a cached png, that picture is
            // returned. The dictionary indexer throws KeyNotFoundException if the key is not
            // cached.
            if (imageId == "languages")
                return _dynamicImages[_ribbonHandler.GetCurrentLanguageImageKey()];

            // Pictures loaded from the roaming Images folder take precedence over the handler's
            // pictures with the same id.
            if (_dynamicImages.ContainsKey(imageId))
                return _dynamicImages[imageId];

            // Records every id that was not found among the loaded pictures before falling back to
            // the handler. Because it is a HashSet, repeated ids are stored once.
            oldImages.Add(imageId);

            return _ribbonHandler.GetImage(imageId);
        }

        /// <summary>
        /// Unlike the "languages" branch in GetImage, this callback returns null when the current
        /// language key has no cached picture.
        /// </summary>
        public stdole.IPictureDisp GetLanguageImage(IRibbonControl ctrl)
        {
            var key = _ribbonHandler.GetCurrentLanguageImageKey();
            return _dynamicImages.ContainsKey(key)
                ? _dynamicImages[key]
                : null;
        }

        /// <summary>
        /// Этот callback вызывается из cboFSProStyleList, чтобы вернуть необходимые картинки для выпадающего списка со стилями
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public stdole.IPictureDisp GetStylesItemImage(IRibbonControl ctrl, int index)
        {
            return _ribbonHandler.GetStylesItemImage(ctrl, index);
        }

        /// <summary>
        /// Office reports only the index of the chosen gallery item, so the index is turned into
        /// its label and sent through the same path as typed text. That path also refreshes the
        /// block buttons.
        /// </summary>
        public void StyleSelectedHandler(IRibbonControl ctrl, string selectedId, int index)
        {
            cboFSProStyleList_TextChanged(ctrl, this.GetStylesItemLabel(ctrl, index));
        }

        /// <summary>
        /// Метод возвращает индекс текущего стиля
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns>Индекс выделенного стиля</returns>
        public int GetStylesStyleIndex(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetCurrentStyleIndex();
        }


        public stdole.IPictureDisp GetSelectedFontSetImage(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetSelectedFontSetImage(ctrl);
        }

        public stdole.IPictureDisp GetInfoTypeImage(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetInfoTypeImage(ctrl);
        }

        /// <summary>
        /// Получить название контрола
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        /// <returns>Label контрола для локализации</returns>
        public string GetLabel(IRibbonControl ctrl)
        {
            // The main tab's label comes from a localized message instead of the handler, so the
            // tab caption follows Messages.RibbonLabel2020.
            if (ctrl.Id == "ribFSProMain")
            {
                return Messages.RibbonLabel2020.Text;
            }
            return _ribbonHandler.GetLabel(ctrl);
        }

        public bool IsUpdateEnabled(IRibbonControl ctrl)
        {
            return _ribbonHandler.IsUpdateEnabled(ctrl);
        }

        /// <summary>
        /// Получить видимость контрола 
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        /// <returns>true: видимый. false: скрытый</returns>
        public bool GetVisible(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetVisible(ctrl);
        }

        /// <summary>
        /// A missing PublishEnabled setting counts as "True". The comparison is case-insensitive
        /// through ToUpper: "true" and "TRUE" show the control, while "false", "0" or "yes" hide
        /// it.
        /// </summary>
        public bool GetVisiblePublish(IRibbonControl ctrl)
        {
            var publishEnabled = (SystemSettings.Instance.GetSetting("PublishEnabled") ?? bool.TrueString).ToUpper();
            return publishEnabled == bool.TrueString.ToUpper();
        }
        /// <summary>
        /// Uses the same rule as GetVisiblePublish for the ConsoleEnabled setting: the control is
        /// visible when the setting is missing or equals "true" in any letter case.
        /// </summary>
        public bool GetVisibleConsole(IRibbonControl ctrl)
        {
            var consoleEnabled = (SystemSettings.Instance.GetSetting("ConsoleEnabled") ?? bool.TrueString).ToUpper();
            return consoleEnabled == bool.TrueString.ToUpper();
        }

        public bool GetVisibleSharepointItems(IRibbonControl ctrl)
        {
            return Globals.FeaturesManager.SharepointIntegration;
        }

        /// <summary>
        /// Visible only while the cloud session file exists in the local Data folder.
        /// GetVisibleLogIn uses the same path with the opposite result, so exactly one of the two
        /// controls shows at a time.
        /// </summary>
        public bool GetVisibleLogOut(IRibbonControl ctrl)
        {
            var folderForOfflineMode = StoreRegistry.FolderOf(StoreLocation.Local, "Data");
            var sessionFilePath = Path.Combine(folderForOfflineMode, "CloudSession.CloudSession.dat");

            return File.Exists(sessionFilePath);
        }

        /// <summary>
        /// Mirrors GetVisibleLogOut: visible only while no session file exists. Creating or
        /// deleting that file switches the two controls the next time Office queries them.
        /// </summary>
        public bool GetVisibleLogIn(IRibbonControl ctrl)
        {
            var folderForOfflineMode = StoreRegistry.FolderOf(StoreLocation.Local, "Data");
            var sessionFilePath = Path.Combine(folderForOfflineMode, "CloudSession.CloudSession.dat");
            return !File.Exists(sessionFilePath);
        }

        public bool GetBoxAssistedInfoTypeVisibleStatus(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetBoxAssistedInfoTypeVisibleStatus(ctrl);
        }

        /// <summary>
        /// Определение активности заданного контрола
        /// </summary>
        /// <param name="ctrl">Контрол, для которого трубеутся определить его состояние активности</param>
        /// 
        /// <returns>Состояние активности запрашиваемого контрола</returns>
        public bool GetEnable(IRibbonControl ctrl)
        {
            // An empty list disables the menu. A null list skips this rule entirely, and the id
            // then falls through to the later checks.
            if (_customWizards != null && ctrl.Id == "MnuCustomTemplates") return _customWizards.Count > 0;

            // Computed for every id that reaches this point, although only the two set lookups
            // below use it.
            var attachmentEnabled = _ribbonHandler.GetAttachMenuEnabled(ctrl);

            if (_controlsThatNeedDocument.Contains(ctrl.Id))
                return attachmentEnabled;

            if (_controlsThatNeedAttachment.Contains(ctrl.Id))
                return attachmentEnabled && DocManager.Active.IsAttached;

            return _ribbonHandler.GetEnable(ctrl);
        }

        public bool GetEnableTargetManager(IRibbonControl ctrl)
        {
            return true;
        }

        /// <summary>
        /// Определение статуса активности контрола для элементов блока
        /// </summary>
        /// <param name="ctrl">Контрол, активность которого требуется определить</param>
        /// 
        /// <returns>Статус активности контрола</returns>
        public bool GetBlockEnable(IRibbonControl ctrl)
        {
            // Block controls are disabled outright unless the attach menu is enabled and the
            // active document is attached; the style check below runs only after both pass.
            if(!_ribbonHandler.GetAttachMenuEnabled(ctrl) || !DocManager.Active.IsAttached)
            {
                return false;
            }

            // The twelve style names are read from StyleNames on each call, so the comparison
            // below follows whatever names those entries currently hold.
            string MAP_TITLE = StyleNames.MapTitle.Name;
            string BLOCK_LABEL = StyleNames.BlockLabel.Name;
            string BLOCK_TEXT = StyleNames.BlockText.Name;
            string BLOCK_LINE = StyleNames.BlockLine.Name;
            string TABLE_HEADER_TEXT = StyleNames.TableHeaderText.Name;
            string TABLE_TEXT = StyleNames.TableText.Name;
            string BULLET_TEXT1 = StyleNames.BulletText1.Name;
            string BULLET_TEXT2 = StyleNames.BulletText2.Name;
            string BULLET_TEXT3 = StyleNames.BulletText3.Name;
            string NUMBERED_LIST1 = StyleNames.NumberedList1.Name;
            string NUMBERED_LIST2 = StyleNames.NumberedList2.Name;
            string NUMBERED_LIST3 = StyleNames.NumberedList3.Name;

            // With no selection range the method falls through and returns false. Otherwise the
            // paragraph style at the selection decides.
            var rng = FSTools.GetCurrentSelectionsRange();
            if(rng != null)
            {
                var styleName = rng.GetStyleName();
                // Exact, case-sensitive string comparison. A selection styled as map title, block
                // label, text or line, table header or table text, or any of the three bullet or
                // numbered list levels enables the block controls; any other style disables them.
                if(styleName == MAP_TITLE ||
                   styleName == BLOCK_LABEL ||
                   styleName == BLOCK_TEXT ||
                   styleName == BLOCK_LINE ||
                   styleName == TABLE_HEADER_TEXT ||
                   styleName == TABLE_TEXT ||
                   styleName == BULLET_TEXT1 ||
                   styleName == BULLET_TEXT2 ||
                   styleName == BULLET_TEXT3 ||
                   styleName == NUMBERED_LIST1 ||
                   styleName == NUMBERED_LIST2 ||
                   styleName == NUMBERED_LIST3)
                {
                    return true;
                }
            }

            return false;
        }

        public bool GetGroupTableEnable(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetGroupTableEnable(ctrl);
        } 

        public bool GetAccessTableItemsVisible(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetAccessTableItemsVisible(ctrl);
        }

        public bool GetEnableMode(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetEnableMode(ctrl);
        }

        ///<summary>
        ///
        /// Description:        Определение статуса активности группы контролов прикрепления документа
        ///
        /// Arguments:  ctrl    Контрол, активность которого определяется в данный момент
        /// 
        /// Return value:       Значение, определяющее состояние контрола: 
        ///                     true - Контрол активен;
        ///                     false - контрол НЕактивен
        ///
        ///</summary>
        public bool GetAttachMenuEnabled(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetAttachMenuEnabled(ctrl);
        }



        /// <summary>
        /// Метод определяет нажат ли данный контрол
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        /// <returns>true - кнопка нажата, false - кнопка НЕ нажата</returns>
        public bool GetItemPressed(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetItemPressed(ctrl);
        }

        public string GetUpdateNowLabel(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetUpdateNowLabel(ctrl);
        }

        ///<summary>
        ///
        /// Description:        Получение локализованного заголовка указанного контрола приложения.
        ///
        /// Arguments:  control     Контрол, для которого требуется получить локализованный текст
        /// 
        /// Return value:       Строка, содержащая имя контрола
        ///
        ///</summary>
        public string GetTranslatedLabel(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetTranslatedLabel(ctrl);
        }

        ///<summary>
        ///
        /// Description:        Получение локализованного описания указанного контрола приложения.
        ///
        /// Arguments:  control     Контрол, для которого требуется получить локализованный текст
        /// 
        /// Return value:       Строка, содержащая имя контрола
        ///
        ///</summary>
        public string GetTranslatedScreentip(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetTranslatedScreentip(ctrl);
        }

        ///<summary>
        ///
        /// Description:        Получение локализованной подсказки указанного контрола приложения.
        /// 
        /// Arguments:  control     Контрол, для которого требуется получить локализованный текст
        /// 
        /// Return value:       Строка, содержащая имя контрола
        ///
        ///</summary>
        public string GetTranslatedSupertip(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetTranslatedSupertip(ctrl);
        }

        public void OnModeSelectionChange(IRibbonControl ctrl)
        {
            _ribbonHandler.OnModeSelectionChange(ctrl);
        }

        ///<summary>
        ///
        /// Description:        Обработчик нажатия на кнопку "удалить FS Pro" из Backstage.
        ///
        /// Arguments:       	ctrl    Нажатый контрол 
        /// 
        /// Return value:       Нет
        ///
        ///</summary>
        public void BtnRemoveFSPro_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnRemoveFSPro_Click(ctrl);
        }

        /// <summary>
        /// After the wizard runs, the custom template list is reloaded and the menu invalidated, so
        /// Office asks GetEnable and GetCustomTemplates again and shows any template the wizard
        /// added.
        /// </summary>
        public void BtnWizard_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnWizard_Click(ctrl);

            LoadCustomTemplates();
            _ribbonHandler.InvalidateControl("MnuCustomTemplates");
        }

        /// <summary>
        /// Attaching can change the available templates, so the custom template list is reloaded
        /// and its menu invalidated in the same way as after the wizard.
        /// </summary>
        public void BtnAttachFsPro_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnAttachFsPro_Click(ctrl);
            LoadCustomTemplates();
            _ribbonHandler.InvalidateControl("MnuCustomTemplates");
        }

        ///<summary>
        ///
        /// Description:        Форматирует строку повеления
        ///
        /// Arguments:
        ///     ctrl            Контрол, для которого надо получить язык
        ///
        /// Return value:       Форматированная строка
        ///
        ///</summary>
        public string GetLanguages(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetLanguagesNew(ctrl);
        }

        /// <summary>
        /// After the language changes, the template gallery and the new-document template are
        /// fetched again. This matches LoadTemplateImages, so the gallery reflects the new
        /// language. The continued-block-line text is also translated again.
        /// </summary>
        public void OnLanguageChangeClicked(IRibbonControl ctrl)
        {
            _ribbonHandler.OnLanguageChangeClicked(ctrl);

            var res = _ribbonHandler.GetTemplateImages();
            _templateImages = res.imageTypes;
            _templateNewDoc = res.newDocument;

            BlockLineContinued.Translate();
        }

        /// <summary>
        /// Извлечение информационных единиц элемента массворедактирования, хранящегося в централизованном репозитрии SharePoint 
        /// </summary>
        public void MnuReusableItems_Retrieve_Browse_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.MnuReusableItems_Retrieve_Browse_Click(ctrl);
        }

        /// <summary>
        /// If the menu XML contains a closing menu tag, that tag is replaced by separatorTag
        /// followed by all buttonTags joined. Otherwise each "/&gt;" becomes "&gt;" followed by the
        /// joined buttons.
        /// </summary>
        private string GetCompletedMenu(string basicMenu, string separatorTag, string[] buttonTags)
        {
            if (basicMenu.Contains("</menu>")) basicMenu = basicMenu.Replace("</menu>", separatorTag + string.Concat(buttonTags));
            else basicMenu = basicMenu.Replace("/>", ">" + string.Concat(buttonTags));

            return basicMenu;
        }

        /// <summary>
        /// Получаем кнопки для добавления информационных единиц для меню "Черновик"
        /// </summary>
        /// <returns>Созданные кнопки в формате XML</returns>
        public string GetInfoTypesContent(IRibbonControl ctrl)
        {
            return this._ribbonHandler.GetInfoTypesContent(ctrl);
        }



        public void btnInsertPicture_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnInsertPicture_Click(ctrl);
        }

        public void btnInsertVideo_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnInsertVideo_Click(ctrl);
        }


        public void BtnMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnMap_Click(ctrl);
        }

        public void BtnHeadingsPart_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnHeadingsPart_Click(ctrl);
        }

        public void BtnHeadingsPart_Overview_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnHeadingsPart_Overview_Click(ctrl);
        }

        public void BtnHeadingsChapter_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnHeadingsChapter_Click(ctrl);
        }

        public void BtnHeadingsChapter_Overview_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnHeadingsChapter_Overview_Click(ctrl);
        }

        public void BtnHeadingsSection_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnHeadingsSection_Click(ctrl);
        }

        public void BtnHeadingsSection_Overview_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnHeadingsSection_Overview_Click(ctrl);
        }

        public void MnuReusableItems_Save_InTheFSProRibbon_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.MnuReusableItems_Save_InTheFSProRibbon_Click(ctrl);
        }

        public void MnuReusableItems_Save_InFolder_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.MnuReusableItems_Save_InFolder_Click(ctrl);
        }

        public void MnuReusableItems_Save_InSharePoint_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.MnuReusableItems_Save_InSharePoint_Click(ctrl);
        }

        public void btnDeleteMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnDeleteMap_Click(ctrl);
        }

        public void btnInsertPageBreak_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnInsertPageBreak_Click(ctrl);
        }

        /// <summary>
        /// Unlike the other reusable-item handlers, this one ignores the control and calls the
        /// handler's SharePoint search directly.
        /// </summary>
        public void MnuReusableItems_Retrieve_FromSharePoint_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.SearchReusableUnitInSharePoint();
        }

        public void btnManageMaps_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnManageMaps_Click(ctrl);
        }

        public void btnManageSections_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnManageSections_Click(ctrl);
        }

        public void btnManageChapters_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnManageChapters_Click(ctrl);
        }

        public void btnManageParts_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnManageParts_Click(ctrl);
        }
        public void BtnBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnBlock_Click(ctrl);
        }

        public void BtnOversizedBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnOversizedBlock_Click(ctrl);
        }

        public void btnNewBlockLine_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnNewBlockLine_Click(ctrl);
        }

        public void btnDeleteBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnDeleteBlock_Click(ctrl);
        }

        public void BtnPrincipleMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnPrincipleMap_Click(ctrl);
        }

        public void BtnProcessMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnProcessMap_Click(ctrl);
        }

        public void BtnProcedureMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnProcedureMap_Click(ctrl);
        }

        public void BtnConceptMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnConceptMap_Click(ctrl);
        }

        public void BtnStructureMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnStructureMap_Click(ctrl);
        }

        public void BtnFactMap_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnFactMap_Click(ctrl);
        }

        /// <summary>
        /// Called from code rather than from the ribbon XML, since it takes an InfoType instead of
        /// a control. It gives callers the same creation path the ribbon buttons use.
        /// </summary>
        public void CreateBlockForInfoType(InfoType it)
        {
            this._ribbonHandler.CreateBlockForInfoType(it);
        }

        public void CreateMapForInfoType(InfoType it)
        {
            this._ribbonHandler.CreateMapForInfoType(it);
        }

        public void BtnPrincipleBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnPrincipleBlock_Click(ctrl);
        }

        public void BtnProcessBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnProcessBlock_Click(ctrl);
        }

        public void BtnProcedureBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnProcedureBlock_Click(ctrl);
        }

        public void BtnConceptBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnConceptBlock_Click(ctrl);
        }

        public void BtnStructureBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnStructureBlock_Click(ctrl);
        }

        public void BtnFactBlock_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnFactBlock_Click(ctrl);
        }

        public void btnInfoTypeSelected(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnInfoTypeSelected(ctrl);
        }

        public void btnInfoTypeSelectedImpl(InfoType it)
        {
            this._ribbonHandler.btnInfoTypeSelectedImpl(it);
        }

        public void customTable_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.customTable_Click(ctrl);
        }

        public void BtnTableManager_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnTableManager_Click(ctrl);
        }

        /// <summary>
        /// Takes an object so it can be called with a boxed table type; the handler interprets it.
        /// btnInsertStandardTable_Click calls the handler's CreateTable directly with the parsed
        /// enum instead.
        /// </summary>
        public void CreateTable(object typeObj)
        {
            _ribbonHandler.CreateTable(typeObj);
        }

        public void CreateCustomTable(FSProTable fstbl)
        {
            _ribbonHandler.CreateCustomTable(fstbl);
        }
        public void BtnTablePD_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnTablePD_Click(ctrl);

        }

        /// <summary>
        /// After the delete, the pressed control itself is invalidated so Office queries its state
        /// again, since the table it acted on may be gone.
        /// </summary>
        public void btnClassicDeleteTable_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.btnClassicDeleteTable_Click(ctrl);
            _ribbonHandler.InvalidateControl(ctrl.Id);
        }

        public void btnTableUpdateAllTSP_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnTableUpdateAllTSP_Click(ctrl);
        }

        public void UpdateAllTSPTables()
        {
            _ribbonHandler.UpdateAllTSPTables();
        }

        public void btnTableTSP_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnTableTSP_Click(ctrl);
        }

        public void btnTableUpdateTSP_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnTableUpdateTSP_Click(ctrl);
        }

        public void BtnAddOversizedTable_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnAddOversizedTable_Click(ctrl);
        }

        public void BtnClassicTableSubHeader_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableSubHeader_Click(ctrl);
        }

        public void BtnClassicTableDeleteRow_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableDeleteRow_Click(ctrl);
        }

        public void BtnClassicTableInsertRow1_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableInsertRow1_Click(ctrl);
        }

        public void BtnClassicTableNumberRows_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableNumberRows_Click(ctrl);
        }

        public void BtnClassicTableSA_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableSA_Click(ctrl);
        }

        public void BtnClassicTablePF_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTablePF_Click(ctrl);
        }

        public void BtnClassicTableSD_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableSD_Click(ctrl);
        }

        public void BtnClassicTableIT_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableIT_Click(ctrl);
        }

        public void BtnClassicTableWT_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTableWT_Click(ctrl);
        }

        public void BtnClassicTable2col_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTable2col_Click(ctrl);
        }

        public void BtnClassicTable3col_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTable3col_Click(ctrl);
        }

        public void BtnClassicTable4col_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTable4col_Click(ctrl);
        }

        public void BtnClassicTable4ColOversized_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.BtnClassicTable4ColOversized_Click(ctrl);
        }

        /// <summary>
        /// Called both by Office when text is typed in the style combo box and by
        /// StyleSelectedHandler for gallery picks. After the style is applied, the block buttons
        /// are refreshed through DisableBlockButtons.
        /// </summary>
        public void cboFSProStyleList_TextChanged(IRibbonControl ctrl, string text)
        {
            _ribbonHandler.cboFSProStyleList_TextChanged(ctrl, text);
            DisableBlockButtons();
        }

        /// <summary>
        /// Метод устанавливает стиль для выделенного текста
        /// </summary>
        public void SetStyle(StyleName s)
        {
            _ribbonHandler.SetStyle(s);
        }

        public void BtnFSCopy_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnFSCopy_Click(ctrl);
        }

        /// <summary>
        /// Метод возвращает количество стилей, включенных в состав стилей композиции
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns>Количество стилей, включенных в состав стилей композиции</returns>
        public int GetStylesCount(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetStylesCount(ctrl);
        }

        /// <summary>
        /// Метод проверяет установлен ли для выпадающего списка стилей режим FlippedList; если установлен возвращает подпись для стиля по индексу, иначе - пустую строку)
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="index">Индекс стиля в композиции стилей</param>
        /// <returns>Подпись для стиля, или пустую строку (если отсутствует режим FlippedList)</returns>
        public string GetStylesItemLabel(IRibbonControl ctrl, int index)
        {
            return _ribbonHandler.GetStylesItemLabel(ctrl, index);
        }

        public string GetStylesUpdateSelection(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetStylesUpdateSelection(ctrl);
        }

        public void BtnTitleNumbering_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnTitleNumbering_Click(ctrl);
        }

        /// <summary>
        /// Метод для обработки нажатия на кнопку "Точечный список"
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="isPressed"></param>
        public void BtnBullets_Click(IRibbonControl ctrl, bool isPressed)
        {
            _ribbonHandler.BtnBullets_Click(ctrl, isPressed);
        }

        /// <summary>
        /// Метод для обработки нажатия на кнопку "Нумерованный спиок"
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="isPressed"></param>
        public void BtnOrderedList_Click(IRibbonControl ctrl, bool isPressed)
        {
            _ribbonHandler.BtnOrderedList_Click(ctrl, isPressed);
        }

        /// <summary>
        /// Метод для обработки нажатия на кнопку "↑ Поднять уровень"
        /// </summary>
        /// <param name="ctrl"></param>
        public void BtnPromote_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnPromote_Click(ctrl);
        }

        /// <summary>
        /// Метод для обработки нажатия на кнопку "↓ Понизить уровень"
        /// </summary>
        /// <param name="ctrl"></param>
        public void BtnDemote_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnDemote_Click(ctrl);
        }

        /// <summary>
        /// Code entry point shared by promote and demote: demote true lowers the level, false
        /// raises it, as the two button handlers above suggest.
        /// </summary>
        public void PromoteDemote(bool demote)
        {
            _ribbonHandler.PromoteDemote(demote);
        }

        public void btnPublish_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.btnPublish_Click(ctrl);
        }

        /// <summary>
        /// Creates a new controller on every click and updates the custom fields of Word's active
        /// document. The control is listed in _controlsThatNeedAttachment, so GetEnable keeps it
        /// disabled unless the document is attached.
        /// </summary>
        public void btnCustomProperties_Click(IRibbonControl ctrl)
        {
            var customPropertyController = new CustomPropertyController();
            customPropertyController.UpdateCustomFields(Globals.Application.ActiveDocument, true);
        }

        /// <summary>
        /// Inserts the field at the current selection's range, so the insertion point is wherever
        /// the cursor or selection is when the button is pressed.
        /// </summary>
        public void btnInsertPropertyField_Click(IRibbonControl ctrl)
        {
            var customPropertyController = new CustomPropertyController();
            customPropertyController.InsertCustomField(Globals.Application.Selection.Range);
        }


        public void BtnHelp_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.Btn_Help_Click(ctrl);
        }

        public void BtnTutorial_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnTutorial_Click(ctrl);
        }
        /// <summary>
        /// Looks up the console's .url shortcut under the program files folder and hands it to
        /// Process.Start, which opens it through the shell's file association.
        /// </summary>
        public void BtnFsproConsole_Click(IRibbonControl ctrl)
        {
            var consolePath = StoreRegistry.ProgFilesFile("FS Pro 2020 Console.url", "FS Pro Console");
            Process.Start(consolePath);
            return;
        }

        public void BtnAbout_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnAbout_Click(ctrl);
        }

        public void BtnNetworkSettings_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnNetworkSettings_Click(ctrl);
        }

        public void BtnSharepointAccountSettings_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnSharepointAccountSettings_Click(ctrl);
        }



        ///<summary>
        ///
        /// Description:        Обработчик события нажатия на кнопку "Структура"
        ///
        /// Arguments:       	Структура Word 
        /// 
        /// Return value:       Нет
        ///
        ///</summary>
        public void BtnShowOutline_Click(IRibbonControl ctrl, bool pressed)
        {
            _ribbonHandler.BtnShowOutline_Click(ctrl, pressed);
        }

        public void useStyleSet_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.useStyleSet_Click(ctrl);
        }

        public void BtnTOC_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnTOC_Click(ctrl);
        }

        public void BtnStyleSets_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnStyleSets_Click(ctrl);
        }

        /// <summary>
        /// Создает новый набор стилей на основе существующего
        /// </summary>
        /// <param name="ctrl"></param>
        public void BtnNewStyleSets_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnNewStyleSets_Click(ctrl);
        }

        /// <summary>
        /// Проверка имени стиля
        /// </summary>
        /// <param name="name">Строка для проверки на соответствие имени стиля</param>
        /// <returns>Возвращает булево значение</returns>
        public object CheckStyleNameIsBuiltin(object name)
        {
            return _ribbonHandler.CheckStyleNameIsBuiltin(name);
        }

        /// <summary>
        /// Метод определяет стили, интегрированные за приложением(по признаку BuiltIn)
        /// </summary>
        /// <returns>Возвращает словарь стилей, нааходящихся в текущем списке стилей активной композиции стилей</returns>
        public Dictionary<string, FontSet.StyleType> MapBuiltinStyleTypes()
        {
            return _ribbonHandler.MapBuiltinStyleTypes();
        }

        public void btnImportExport_Click(IRibbonControl ctrl)
        {
            this._ribbonHandler.btnImportExport_Click(ctrl);
        }

        public void BtnContinues_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnContinues_Click(ctrl);
        }

        public void BtnContinuesContinueAllPages_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnContinuesContinueAllPages_Click(ctrl);
        }

        public void BtnContinuesContinueRemoveContinue_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnContinuesContinueRemoveContinue_Click(ctrl);
        }

        public void BtnContinuesContinueRemoveAllContinues_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnContinuesContinueRemoveAllContinues_Click(ctrl);
        }

        /// <summary>
        /// Re-checks the license from scratch: remember whether it was valid, deactivate, then
        /// check again. Only a change from valid to invalid deactivates every document and
        /// refreshes the active one.
        /// </summary>
        public void BtnLicense_Click(IRibbonControl ctrl)
        {
            try
            {
                var beforeValid = LicenseHelper.IsValid;

                LicenseHelper.Deactivate();

                LicenseHelper.CheckLicense();

                // If the license was already invalid before the click, or is still valid after the
                // check, documents are left untouched.
                if (beforeValid && !LicenseHelper.IsValid)
                {
                    DocManager.InactivateAll();
                    DocManager.Active.UpdateUI();
                }
            }
            finally
            {
                // Runs in finally, so the whole ribbon is invalidated even if the license calls
                // throw, and every getter is asked again against the new license state.
                _ribbon.Invalidate();
            }
        }

        public void MnuReusableItems_Retrieve_FromTheFSProRibbon_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.MnuReusableItems_Retrieve_FromTheFSProRibbon_Click(ctrl);
        }

        public void BtnTransfer_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnTransfer_Click(ctrl);
        }

        public void BtnActivate_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnActivate_Click(ctrl);
        }

        public void BtnUpdateNow_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnUpdateNow_Click(ctrl);
        }

        public void btnUpdateSettings_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.btnUpdateSettings_Click(ctrl);
        }

        #endregion

        public List<string> GetAvailableFonts()
        {
            return _ribbonHandler.GetAvailableFonts();
        }

        public void DisableBlockButtons()
        {
            _ribbonHandler.DisableBlockButtons();
        }

        public string GetCustomItemLabel(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetCustomItemLabel(ctrl);
        }

        public bool GetCustomItemVisible(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetCustomItemVisible(ctrl);
        }

        /// <summary>
        /// Gallery item count for the new-document template gallery. It is the number of entries
        /// loaded by LoadTemplateImages or by the last language change.
        /// </summary>
        public int GetTemplateItemImageCount(IRibbonControl control)
        {
            return _templateImages.Count;
        }

        /// <summary>
        /// Returns null for an index that has no entry, so the gallery shows an item without a
        /// picture.
        /// </summary>
        public stdole.IPictureDisp GetTemplateItemImage(IRibbonControl ctrl,
            int index)
        {
            return _templateImages.ContainsKey(index)
                ? _templateImages[index].TemplateImage
                : null;
        }

        /// <summary>
        /// Создать новый документ из Wizard-а, заданного в аргументах
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        /// <param name="id">ИД контрола</param>
        /// <param name="index">Индекс контрола в своей группе</param>
        public void CreateNewDocument(IRibbonControl ctrl,
            string id,
            int index)
        {
            _ribbonHandler.CreateNewDocument(_templateImages[index].TemplateName, true);
        }

        /// <summary>
        /// Запускает мастер создания нового документа из шаблона Wizard
        /// </summary>
        /// <param name="ctrl">Контрол</param>
        public void BtnNewDocument_Click(IRibbonControl ctrl)
        {
            // Uses the template cached by LoadTemplateImages or OnLanguageChangeClicked. If
            // neither has run, _templateNewDoc is still null.
            _ribbonHandler.CreateNewDocument(_templateNewDoc.TemplateName, true);
        }

        /// <summary>
        /// Builds the dynamic menu from the current _customWizards list. Each item's click goes to
        /// CreateFromCustomTemplate_Click, which reads the item's Tag as a position in that same
        /// list.
        /// </summary>
        public string GetCustomTemplates(IRibbonControl ctrl)
        {
            return _ribbonHandler.GetDynamicMenu(_customWizards, "CustomTemplate", "CreateFromCustomTemplate_Click", null);
        }

        /// <summary>
        /// The label offers the opposite of the current setting: when the outline pane is hidden on
        /// open it reads "Show Outline upon Open", otherwise "Hide Outline upon Open". The English
        /// text is the fallback when no translation exists.
        /// </summary>
        public string GetShowOutlineUponStart(IRibbonControl ctrl)
        {
            return Globals.Settings.HideOutlinPane
                ? TranslationHelper.GetTranslation("Toolbar.BtnToggleShowOutline", "Show Outline upon Open")
                : TranslationHelper.GetTranslation("Toolbar.BtnToggleHideOutline", "Hide Outline upon Open");
        }

        /// <summary>
        /// Flips the setting, saves it, and invalidates the toggle so GetShowOutlineUponStart
        /// returns the other label. It then removes or restores the outline highlighting to match
        /// the new value.
        /// </summary>
        public void BtnToggleHideOutline_Click(IRibbonControl ctrl)
        {
            Globals.Settings.HideOutlinPane = !Globals.Settings.HideOutlinPane;
            StoreHelper.Save(Globals.Settings);
            _ribbonHandler.InvalidateControl("BtnToggleHideOutline");

            if (Globals.Settings.HideOutlinPane)
            {
                DocManager.Active.Pane.UnhighlightAllElements();
            }
            else
            {
                VisibleOutlineElementHighlighter.Highlight();
            }
        }

        /// <summary>
        /// ctrl.Tag must be an integer string that indexes _customWizards; for example Tag "1"
        /// creates a document from the second custom template name. A non-numeric tag makes
        /// Int32.Parse throw FormatException. The template is created as non-builtin.
        /// </summary>
        public void CreateFromCustomTemplate_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.CreateNewDocument(_customWizards[Int32.Parse(ctrl.Tag)], builtIn: false);
        }

        #region Private methods

        /// <summary>
        /// Scans path for files matching searchPattern and caches each as an Office picture keyed
        /// by its file name without extension. For duplicate keys, such as two files whose names
        /// differ only in extension, the first file found is kept.
        /// </summary>
        private void LoadImages(string prefix, string path, string searchPattern)
        {
            foreach (var file in Directory.GetFiles(path, searchPattern))
            {
                var key = Path.GetFileNameWithoutExtension(file);
                // Skipping keys already present keeps pictures loaded earlier, and avoids the
                // ArgumentException that Dictionary.Add would throw for a duplicate key.
                if (_dynamicImages.ContainsKey(key)) continue;

                _dynamicImages.Add(key, ImageHelper.GetImage(Image.FromFile(Path.Combine(path, file))));
            }
        }

        /// <summary>
        /// Picture cache filled by LoadImages and read by GetImage and GetLanguageImage; keys are
        /// png file names without extension.
        /// </summary>
        private Dictionary<string, stdole.IPictureDisp> _dynamicImages = new Dictionary<string, stdole.IPictureDisp>();
        /// <summary>
        /// Keyed by gallery index. It is replaced as a whole from the handler's result, not merged,
        /// each time templates are loaded or the language changes.
        /// </summary>
        private Dictionary<int, TemplateDocument> _templateImages = new Dictionary<int, TemplateDocument>();
        /// <summary>
        /// Collects the image ids that GetImage could not find in _dynamicImages.
        /// </summary>
        HashSet<string> oldImages = new HashSet<string>();
        /// <summary>
        /// Stores both parts of the handler's result together, so the gallery list and the
        /// new-document template always come from the same call.
        /// </summary>
        private void LoadTemplateImages()
        {
            var res = _ribbonHandler.GetTemplateImages();
            _templateImages = res.imageTypes;
            _templateNewDoc = res.newDocument;
        }

        /// <summary>
        /// Keeps only the names of templates whose IsBuiltin is false, in the order SettingsManager
        /// returns them. That order is what the numeric tags read by CreateFromCustomTemplate_Click
        /// refer to.
        /// </summary>
        private void LoadCustomTemplates()
        {
            _customWizards = SettingsManager.GetTemplates().Where(s => !s.IsBuiltin).Select(s => s.Name).ToList();
        }
        /// <summary>
        /// The control's Tag holds the enum name written by GetStandardTables, for example
        /// "TwoColumn". If Enum.TryParse fails, the click does nothing.
        /// </summary>
        public void btnInsertStandardTable_Click(IRibbonControl ctrl)
        {
            var typeStr = ctrl.Tag;
            FSProTable.TableType type;
            if (Enum.TryParse(typeStr, out type))
            {
                _ribbonHandler.CreateTable(type);
            }
        }

        /// <summary>
        /// The Tag holds the table name set by GetCustomTables. The lookup is an ordinal-like,
        /// case-sensitive InvariantCulture comparison over all configured tables, and the first
        /// match wins. With no match, nothing is inserted.
        /// </summary>
        public void btnInsertCustomTable_Click(IRibbonControl ctrl)
        {
            var tableName = ctrl.Tag;
            var fstbl = SettingsManager.GetTables().Where(t => string.Compare(t.Name, tableName, StringComparison.InvariantCulture) == 0).FirstOrDefault();
            if (fstbl != null)
            {
                _ribbonHandler.CreateCustomTable(fstbl);
            }
        }

        /// <summary>
        /// Enables the custom table menu only when SettingsManager has at least one table of type
        /// UserDefined.
        /// </summary>
        public bool GetCustomTablesEnabled(IRibbonControl ctrl)
        {
            var tables = SettingsManager.GetTables().Where(t => t.Type == FSProTable.TableType.UserDefined).ToList();
            return tables.Count > 0;
        }

        /// <summary>
        /// Builds one button per user-defined table, with ids numbered by position. Three tables
        /// give btnInsertCustomTable_0 to _2, each with the table name as both label and tag. No
        /// tables give an empty button array.
        /// </summary>
        public string GetCustomTables(IRibbonControl ctrl)
        {
            var buttons = new List<ButtonItem>();

            var tables = SettingsManager.GetTables().Where(t => t.Type == FSProTable.TableType.UserDefined).ToList();
            for (var i = 0; i < tables.Count; i++)
            {
                var btn = new ButtonItem();
                btn.Id = string.Format("btnInsertCustomTable_{0}", i);
                btn.OnActionCallBack = "btnInsertCustomTable_Click";
                btn.Tag = tables[i].Name;
                btn.Label = tables[i].Name;
                buttons.Add(btn);
            }

            var menu = ItemBuilder.BuildMenu(buttons.ToArray());
            return menu;
        }

        public void BtnOverviewMap_Click(IRibbonControl ctrl)
        {
            _ribbonHandler.BtnOverviewMap_Click();
        }

        /// <summary>
        /// Builds the standard table menu from configured tables whose type is in
        /// _allowedStandardTables. Each button's id and tag are the enum name, for example
        /// btnInsertStandardTable_ThreeColumn, and its label is the translated enum text.
        /// </summary>
        public string GetStandardTables(IRibbonControl ctrl)
        {
            var buttons = new List<ButtonItem>();

            var tables = SettingsManager.GetTables().Where(t => _allowedStandardTables.Contains(t.Type)).ToList();
            foreach (var ft in tables)
            {
                var btn = new ButtonItem();
                btn.Id = string.Format("btnInsertStandardTable_{0}", ft.Type);
                btn.OnActionCallBack = "btnInsertStandardTable_Click";
                btn.Tag = ft.Type.ToString();
                btn.Label = EnumTranslator.GetEnumText(ft.Type);
                // The icon is chosen from the table's stored name, not its type. A name other than
                // the three listed leaves the button without an image.
                switch (ft.Name)
                {
                    case "twocolumntable":
                        btn.Image = "menu-table-2c";
                        break;
                    case "threecolumntable":
                        btn.Image = "menu-table-3c";
                        break;
                    case "fourcolumntable":
                        btn.Image = "menu-table-4c";
                        break;
                }
                buttons.Add(btn);
            }

            var menu = ItemBuilder.BuildMenu(buttons.ToArray());
            return menu;
        }

        #endregion

        #region IStyleProvider Members

        /// <summary>
        /// Part of the IStyleProvider contract; it only forwards the features update to the
        /// handler.
        /// </summary>
        public void OnFeaturesUpdated()
        {
            _ribbonHandler.OnFeaturesUpdated();
        }

        #endregion

        public void BtnTargetManager_Click(IRibbonControl ctr)
        {
            _ribbonHandler.BtnTargetManager_Click(ctr);
        }
    }

}
