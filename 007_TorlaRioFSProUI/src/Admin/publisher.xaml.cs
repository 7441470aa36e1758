/*
 * Runs a publish dialog that either uploads the current document to a cloud publishing service or
 * writes it locally as HTML or XML. The constructor loads the stored local settings, fills the
 * stylesheet lists, wires the target pickers and asks the cloud controller which templates exist.
 * Checkbox handlers keep the output options consistent and write them into whichever settings
 * object `Item` currently points at. `btnPublish_Click` validates the active tab's inputs and sets
 * `DialogResult` to true. It then leaves the chosen settings in `CloudItem` or `LocalItem` for the
 * caller to read.
 */
using TorlaRio.Core;
using TorlaRio.Core.Helpers;
using TorlaRio.Core.I18n;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Publish;
using TorlaRio.FSPro.Store;
using static TorlaRio.FSPro.Store.UIData;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Threading;
using StoreUi = TorlaRio.FSPro.Store.UIData;

namespace TorlaRio.FSPro.UI.Admin
{
  /// <summary>
  /// Interaction logic for Publisher.xaml
  /// </summary>
  public partial class Publisher : Window, INPCExternal, INotifyPropertyChanged, StoreUi.Publisher
  {
    SHDocVw.InternetExplorer IE = null;

    const string DisableCloudPublishSetting = "DisableCloudPublish";

    /// <summary>
    /// Result of the capability request made in the constructor. The default template is looked up
    /// in its `Templates` list.
    /// </summary>
    public CloudPublishCapabilities CloudPublishCapabilities { get; set; }
    public List<TemplateDataItem> Templates { get; set; }
    private bool IsDirty;

    private CloudPublishTemplate _selectedTemplate;
    /// <summary>
    /// Raises PropertyChanged itself, so bindings follow a default template chosen in the
    /// constructor.
    /// </summary>
    public CloudPublishTemplate SelectedTemplate
    {
      get { return _selectedTemplate; }
      set
      {
        _selectedTemplate = value;
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("SelectedTemplate"));
        }
      }
    }

    public string PublicationName { get; set; }
    public bool UsePassword { get; set; }
    public string Password { get; set; }
    /// <summary>
    /// Computed on every read from the system setting, so changing the flag takes effect the next
    /// time bindings re-read this property.
    /// </summary>
    public Visibility CloudPublishVisibility
    {
      get
      {
        return SystemSettings.Instance.GetSettingFlag(DisableCloudPublishSetting) ? Visibility.Collapsed : Visibility.Visible;
      }
    }
    /// <summary>
    /// True exactly when cloud publishing is hidden by the setting, so the desktop path is the only
    /// one offered.
    /// </summary>
    public bool DesktopPublishSelected
    {
      get { return CloudPublishVisibility == Visibility.Collapsed; }
    }

    /// <summary>
    /// `docName` seeds both the cloud publication name and the local item name. The two are
    /// separate fields and are edited independently afterwards.
    /// </summary>
    public Publisher(bool advancedTemplate, string docName, ITargetManager targetManager, ITargetFilter targetFilter)
    {
      // Starts from the last saved local settings but clears the name and replaces the output
      // options, so earlier zip and separate-map choices do not carry over.
      LocalItem = StoreHelper.ReadOrDefault<PublisherSettings>();
      LocalItem.Name = string.Empty;
      PublicationName = ItemName = docName;
      LocalItem.Output = new PublisherSettings.OutputOptions();

      InitializeComponent();
      SetList(StylesheetManager.GetList());
      // The default stylesheet and screen are the first list entries whose name starts with "IMI".
      // If none match, the result is null, which is the "none" entry that SetList puts first.
      ItemXsl = (XslList.Where(el => el != null && el.Name != null && el.Name.StartsWith("IMI")).FirstOrDefault());
      ItemScreen = (ScreenList.Where(el => el != null && el.Name != null && el.Name.StartsWith("IMI")).FirstOrDefault());
      EnumTranslator.GetEnumTexts<Stylesheet.CategoryType>();

      btnDelete.IsEnabled = btnSave.IsEnabled = false;

      // The target pickers and their labels appear only when targeting is enabled and at least one
      // target is in use.
      if (!targetManager.Enabled)
      {
        tslp.Visibility = lblHtmlTarget.Visibility = tslpxml.Visibility = lblTargetsXml.Visibility = Visibility.Collapsed;
      }
      else
      {
        var selectVisible = (targetManager.GetUsedTargets().Count > 0) ? Visibility.Visible : Visibility.Collapsed;
        tslp.Visibility = lblHtmlTarget.Visibility = tslpxml.Visibility = lblTargetsXml.Visibility = selectVisible;
      }
      mcct.TargetManager = targetManager;
      tslp.TargetManager = targetManager;
      tslpxml.TargetManager = targetManager;

      mcct.TargetFilter = targetFilter;
      tslp.TargetFilter = targetFilter;
      tslpxml.TargetFilter = targetFilter;

      var templatesResult = new CloudPublishController().RequestCapabilities();
      this.CloudPublishCapabilities = templatesResult.Result;
      // Templates are built only when the request succeeded and the service reports it can
      // publish. Otherwise `Templates` stays null.
      if (templatesResult.ResultStatus == RequestResultStatus.OK
        && templatesResult.Result.IsServiceAvailable
        && templatesResult.Result.CanPublish)
      {
        this.Templates = new List<TemplateDataItem>();

        foreach (var template in this.CloudPublishCapabilities.Templates)
        {
          var templateDataItem = new TemplateDataItem(template);
          // Template name and description are replaced by their translation, falling back to the
          // original text when no translation exists.
          templateDataItem.Template.Name = TranslationHelper.GetTranslation(templateDataItem.Template.Name, templateDataItem.Template.Name);
          templateDataItem.Template.Description = TranslationHelper.GetTranslation(templateDataItem.Template.Description, templateDataItem.Template.Description);
          this.Templates.Add(templateDataItem);
        }

        if (!advancedTemplate)
        {
          // For normal templates, the WEB2 template shouldn't be used
          // Remove WEB2 template for normal publish
          var web2Template = CloudPublishCapabilities.Templates
            .Where(t => t.Code == "web2")
            .FirstOrDefault();

          if (web2Template != null)
          {
            // Drops the "web2" entry from the capabilities' template list, which the
            // default-template lookup below searches.
            CloudPublishCapabilities.Templates.Remove(web2Template);
          }
        }
      }
      // With no default template code, `SelectedTemplate` stays null and Publish reports that no
      // template is selected.
      if (!string.IsNullOrEmpty(CloudPublishCapabilities.DefaultTemplate))
      {
        var selectedTemplate = CloudPublishCapabilities.Templates
          .Where(t => t.Code == CloudPublishCapabilities.DefaultTemplate)
          .FirstOrDefault();
        SelectedTemplate = selectedTemplate;
      }

      // The window binds to itself, so XAML bindings resolve against these properties.
      this.DataContext = this;
      UITranslator.Translate(this, hplManagement);

      chkMapsSeparateHtml.Checked += chkMapsSeparateHtml_Checked;
      chkMapsSeparateHtml.Unchecked += chkMapsSeparateHtml_Unchecked;
      chkMapsSeparateXml.Checked += chkMapsSeparateXml_Checked;
      chkMapsSeparateXml.Unchecked += chkMapsSeparateXml_Unchecked;
      chkEmbedImages.Checked += chkEmbedImages_Checked;
      chkEmbedImages.Unchecked += chkEmbedImages_Unchecked;
      chkZipHtml.Checked += chkZip_Checked;
      chkZipHtml.Unchecked += chkZip_Unchecked;
      chkZipXml.Checked += chkZip_Checked;
      chkZipXml.Unchecked += chkZip_Unchecked;
      chkEmbedImages.Content = TranslationHelper.GetTranslation("Controls.Publisher.chkEmbedImages", "Embed images in .htm file");
      tabMain.SelectionChanged += new SelectionChangedEventHandler(tabMain_SelectionChanged);
      lblTitle.Text = TranslationHelper.GetTranslation("Publisher.lblTitle", lblTitle.Text);
      // Called last, after translation and event wiring.
      WindowsHelper.SetWordOwner(this);
    }

    /// <summary>
    /// Zip is stored on `Item`, so the flag lands on the settings of whichever tab is active.
    /// </summary>
    private void chkZip_Unchecked(object sender, RoutedEventArgs e)
    {
      Item.Output.Zip = false;
    }

    private void chkZip_Checked(object sender, RoutedEventArgs e)
    {
      Item.Output.Zip = true;
    }

    /// <summary>
    /// Zipping only applies to separate map output, so clearing this box disables the zip box. The
    /// zip box's IsEnabledChanged handler then unchecks it, which sets `Output.Zip` to false.
    /// </summary>
    void chkMapsSeparateXml_Unchecked(object sender, RoutedEventArgs e)
    {
      chkZipXml.IsEnabled = false;
      Item.Output.AsSeperateMap = false;
    }

    void chkMapsSeparateXml_Checked(object sender, RoutedEventArgs e)
    {
      chkZipXml.IsEnabled = true;
      Item.Output.AsSeperateMap = true;
    }

    /// <summary>
    /// `Item` depends on which tab is selected, so bindings are told to re-read it whenever the tab
    /// changes.
    /// </summary>
    private void tabMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ((INPCExternal)this).OnPropertyChanged("Item");
    }

    /// <summary>
    /// Embedding images and writing maps as separate HTML exclude each other. Each checkbox
    /// disables the other while it is checked.
    /// </summary>
    private void chkEmbedImages_Unchecked(object sender, RoutedEventArgs e)
    {
      chkMapsSeparateHtml.IsEnabled = true;
    }

    private void chkEmbedImages_Checked(object sender, RoutedEventArgs e)
    {
      chkMapsSeparateHtml.IsEnabled = false;
    }

    /// <summary>
    /// Clearing separate maps re-enables embedding and disables zipping. Disabling the zip box also
    /// unchecks it through chkZipHtml_IsEnabledChanged.
    /// </summary>
    private void chkMapsSeparateHtml_Unchecked(object sender, RoutedEventArgs e)
    {
      chkEmbedImages.IsEnabled = true;
      chkZipHtml.IsEnabled = false;
      Item.Output.AsSeperateMap = false;
    }

    private void chkMapsSeparateHtml_Checked(object sender, RoutedEventArgs e)
    {
      chkEmbedImages.IsEnabled = false;
      chkZipHtml.IsEnabled = true;
      Item.Output.AsSeperateMap = true;
    }

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Properties

    /// <summary>
    /// The Item* properties are wrappers over `LocalItem` that raise change notifications through
    /// INPCExternal.
    /// </summary>
    public string ItemName
    {
      get { return LocalItem.Name; }
      set
      {
        LocalItem.Name = value;
        ((INPCExternal)this).OnPropertyChanged("ItemName");
      }
    }

    public string ItemFolder
    {
      get { return LocalItem.Folder; }
      set
      {
        LocalItem.Folder = value;
        ((INPCExternal)this).OnPropertyChanged("ItemFolder");
      }
    }
    public string ItemXmlFolder
    {
      get { return LocalItem.XmlFolder; }
      set
      {
        LocalItem.XmlFolder = value;
        ((INPCExternal)this).OnPropertyChanged("ItemXmlFolder");
      }
    }
    public string ItemHtmlFolder
    {
      get { return LocalItem.HtmlFolder; }
      set
      {
        LocalItem.HtmlFolder = value;
        ((INPCExternal)this).OnPropertyChanged("ItemHtmlFolder");
      }
    }
    public Stylesheet ItemXsl
    {
      get { return LocalItem.Xsl; }
      set
      {
        LocalItem.Xsl = value;
        ((INPCExternal)this).OnPropertyChanged("ItemXsl");
      }
    }
    public Stylesheet ItemScreen
    {
      get { return LocalItem.Screen; }
      set
      {
        LocalItem.Screen = value;
        ((INPCExternal)this).OnPropertyChanged("ItemScreen");
      }
    }
    public TrulyObservableCollection<Stylesheet> List { get; set; }
    public Stylesheet SelectedItem { get; set; }
    public List<Stylesheet> ScreenList { get; set; }
    public List<Stylesheet> XslList { get; set; }

    #endregion Properties

    /// <summary>
    /// Returns `CloudItem` while the cloud tab is selected and `LocalItem` otherwise. `CloudItem`
    /// is only assigned during a cloud publish.
    /// </summary>
    public PublisherSettings Item
    {
      get { return (tabCloudPublish.IsSelected) ? CloudItem : LocalItem; }
    }

    public PublisherSettings CloudItem { get; private set; }
    public PublisherSettings LocalItem { get; set; }

    #region INPCExternal Members
    /// <summary>
    /// Implemented explicitly, so the class calls it through an INPCExternal cast.
    /// </summary>
    void INPCExternal.OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Fills two views. `List` is the editable grid collection built from a clone, and dirty
    /// tracking is hooked to it. `XslList` and `ScreenList` are the pickers, built from the passed
    /// list with a null entry first for "none". Example: [A (XSL), B (CSS)] gives l = [null, A, B],
    /// so XslList = [null, A] and ScreenList = [null, B].
    /// </summary>
    private void SetList(IEnumerable<Stylesheet> list)
    {
      TrulyObservableCollection<Stylesheet> col = new TrulyObservableCollection<Stylesheet>(IOHelper.Clone(list));
      foreach (Stylesheet f in col)
      {
        f.Name = TranslationHelper.GetTranslation("TextLiterals.Stylesheet." + f.Name, f.Name);
      }
      this.Set(x => x.List, col);
      // Each call creates a new collection and subscribes to it, so any add or remove in the grid
      // marks the page dirty.
      List.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(List_CollectionChanged);
      foreach (Stylesheet f in list)
      {
        f.Name = TranslationHelper.GetTranslation("TextLiterals.Stylesheet." + f.Name, f.Name);
      }
      var l = list.ToList();
      l.Insert(0, null);
      this.Set(x => x.XslList, l.FindAll(f => f == null || (f != null && f.Category == Stylesheet.CategoryType.XSL)).ToList());
      this.Set(x => x.ScreenList, l.Where(f => f == null || (f != null && f.Category == Stylesheet.CategoryType.CSS)).ToList());
    }

    void List_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      Dirty(true);
    }

    /// <summary>
    /// Stores the chosen folder only when the dialog returns true. Cancel leaves `ItemFolder`
    /// unchanged.
    /// </summary>
    void SelectPublishFolder(object sender, RoutedEventArgs e)
    {
      var folderDialog = new Avalon.Windows.Dialogs.FolderBrowserDialog
      {
        BrowseShares = false,
        BrowseFiles = false,
        Title = Translations.PublishTo.Text
      };
      var result = folderDialog.ShowDialog();
      if (result.HasValue && result.Value)
        this.Set(x => x.ItemFolder, folderDialog.SelectedPath);
    }

    /// <summary>
    /// Publish is disabled on the settings tab. `SaveAsXml` follows the XML tab so the file-exists
    /// check uses the right extension.
    /// </summary>
    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (btnPublish != null)
        btnPublish.IsEnabled = !tabSettings.IsSelected;
      LocalItem.SaveAsXml = tabXml.IsSelected;
    }

    void btnClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Only checks for an empty value and shows the shared "no name and folder" message.
    /// </summary>
    bool ValidatePublishFolder(string folder)
    {
      if (string.IsNullOrEmpty(folder))
      {
        UIMessages.NoNameAndFolder.Show();
        return false;
      }
      return true;
    }

    /// <summary>
    /// Cloud and local publishing are chosen by the selected tab. Both end by setting DialogResult
    /// true and closing, leaving the caller to read `Item`, `CloudItem` or `LocalItem`.
    /// </summary>
    void btnPublish_Click(object sender, RoutedEventArgs e)
    {
      if (tabCloudPublish.IsSelected)
      {
        // Block: Publish on cloud

        if (SystemSettings.Instance.GetSettingFlag(DisableCloudPublishSetting)) return;

        if (string.IsNullOrEmpty(this.PublicationName))
        {
          FSProMessages.NoPublicationName.Show();
          return;
        }
        // A colon is replaced by its mapped character from IOHelper.SpecialChars before the
        // invalid-path-character check, so a colon alone does not reject the name.
        this.PublicationName = this.PublicationName.Replace(':', IOHelper.SpecialChars[':']);

        var invalidChars = Path.GetInvalidPathChars();
        foreach (var c in invalidChars)
        {
          if (this.PublicationName.Contains(c))
          {
            var strInvalidChars = string.Join(" ", invalidChars);

            // The message's format text is filled with the invalid characters before the same
            // message is shown.
            ITranslatable wrongCharactersMessage = FSProMessages.PublicationNameWrongCharacters;
            wrongCharactersMessage.Text = string.Format(wrongCharactersMessage.Text, strInvalidChars);
            FSProMessages.PublicationNameWrongCharacters.Show();
            return;
          }
        }

        string templateCode = (SelectedTemplate != null) ? SelectedTemplate.Code : null;
        if (templateCode == null)
        {
          FSProMessages.NoTemplateSelected.Show();
          return;
        }
        // A password is required only when password protection is on. Whitespace alone counts as
        // empty.
        if (UsePassword && string.IsNullOrWhiteSpace(Password))
        {
          FSProMessages.NoPublishPassword.Show();
          return;
        }

        var controller = new CloudPublishController();
        // A null result means the server could not be reached. True means a publication with this
        // name already exists, and the user must confirm replacing it.
        var existanceResult = controller.RequestExistance(this.PublicationName);
        if (!existanceResult.HasValue)
        {
          FSProMessages.CloudServerNotAvailable.Show();
          return;
        }

        if (existanceResult.Value && FSProMessages.ReplacePublishedDocument.Show() != DialogMsg.DialogResult.Yes)
        {
          return;
        }

        // The cloud settings come from the controller for this name and then get the targets
        // chosen in the cloud target picker.
        CloudItem = controller.GetPublisherSettings(this.PublicationName);
        CloudItem.SelectedTargets.AddRange(this.mcct.SelectedTargets.Select(t => t.Target.Id));
        CloudItem.CloudPublishSettings = new CloudPublishSettings
        {
          PublicationName = this.PublicationName,
          Password = this.UsePassword ? this.Password : null,
          TemplateCode = templateCode,
        };

        this.DialogResult = true;
        Close();
      }
      else
      {
        // Local publish

        ItemName = ItemName.Replace(':', IOHelper.SpecialChars[':']);

        if (string.IsNullOrEmpty(ItemName))
        {
          UIMessages.NoNameAndFolder.Show();
          return;
        }

        // Clears targets left over from the stored settings before adding those of the active tab.
        Item.SelectedTargets.Clear();
        if (tabHtml.IsSelected)
        {
          if (!ValidatePublishFolder(txtFolderHtml.Text))
          {
            return;
          }
          ItemHtmlFolder = txtFolderHtml.Text;
          ItemFolder = ItemHtmlFolder;
          Item.SelectedTargets.AddRange(tslp.SelectedTargets.Select(t => t.Target.Id));
        }
        else if (tabXml.IsSelected)
        {
          if (!ValidatePublishFolder(txtFolderXml.Text))
          {
            return;
          }

          ItemXmlFolder = txtFolderXml.Text;
          ItemFolder = ItemXmlFolder;
          Item.SelectedTargets.AddRange(tslpxml.SelectedTargets.Select(t => t.Target.Id));
        }

        // Asks before overwriting. For separate, unzipped maps the whole folder counts. Otherwise
        // the single output file is checked: Name "Doc" with separate maps and zip gives Doc.zip,
        // with XML gives Doc.xml, else Doc.html. Answering No cancels the publish.
        if (((Item.Output.AsSeperateMap && !Item.Output.Zip && IOHelper.DirectoryExists(Item.Folder))
          || IOHelper.IsFileExists(Path.Combine(Item.Folder, Item.Name + (Item.Output.AsSeperateMap && Item.Output.Zip ? ".zip" : (Item.SaveAsXml ? ".xml" : ".html")))))
          && UIMessages.PublishTargetExists.Show() == DialogMsg.DialogResult.No)
          return;

        // Only the local settings are persisted. The cloud path keeps its settings in memory.
        StoreHelper.Save(LocalItem);
        this.DialogResult = true;
        Close();
      }
    }

    /// <summary>
    /// The new stylesheet goes into the grid collection, and SetList rebuilds every list so the
    /// pickers include it. This also marks the page dirty through CollectionChanged.
    /// </summary>
    void btnAdd_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

      dlg.Filter = StylesheetManager.GetFilters();
      if (dlg.ShowDialog() != true)
        return;
      Stylesheet f = StylesheetManager.Create(dlg.FileName);
      List.Add(f);
      SetList(List);
    }

    void btnDelete_Click(object sender, RoutedEventArgs e)
    {
      List.Remove(SelectedItem);
    }

    /// <summary>
    /// Writes the grid collection and rebuilds the lists from it, then clears the dirty state.
    /// </summary>
    void btnSave_Click(object sender, RoutedEventArgs e)
    {
      StylesheetManager.Save(List.ToList());
      SetList(List);
      Dirty(false);
    }

    private void dgSheets_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Built-in stylesheets cannot be deleted.
      btnDelete.IsEnabled = SelectedItem != null && !SelectedItem.IsBuiltin;
      if (!btnSave.IsDefault)
      {
        btnDelete.IsDefault = true;
      }
    }

    /// <summary>
    /// Acts only on a state change. While dirty, Save is enabled and is the default button.
    /// Otherwise Save is disabled and stops being the default.
    /// </summary>
    private void Dirty(bool d)
    {
      if (IsDirty != d)
      {
        IsDirty = d;
        btnSave.IsEnabled = IsDirty;
        if (IsDirty)
        {
          btnSave.IsDefault = true;
          btnDelete.IsDefault = false;
        }
        else
        {
          btnSave.IsDefault = false;
        }
      }
    }

    /// <summary>
    /// Unchecks zip whenever the box becomes disabled, so a hidden zip choice cannot stay active.
    /// Unchecking fires chkZip_Unchecked, which resets `Output.Zip`.
    /// </summary>
    private void chkZipHtml_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (!chkZipHtml.IsEnabled && chkZipHtml.IsChecked.Value)
      {
        chkZipHtml.IsChecked = false;
      }
    }

    private void chkZipXml_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (!chkZipXml.IsEnabled && chkZipXml.IsChecked.Value)
      {
        chkZipXml.IsChecked = false;
      }
    }

    private void hplManagement_Click(object sender, RoutedEventArgs e)
    {
      // Opens the publications management page with the license session key appended to the URL.
      Process.Start(CloudPublishController.GoToPublicationsUrl + LicenseHelper.GetLicenseSessionKey());
    }

    /// <summary>
    /// When the name box becomes visible, it gets focus within its tab and its existing text is
    /// selected for quick replacement.
    /// </summary>
    private void txtCloudPublicationName_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
      {
        FocusManager.SetFocusedElement(tabCloudPublish, this.txtCloudPublicationName);
        TrySelect(this.txtCloudPublicationName);
      }
    }

    /// <summary>
    /// Selects only when there is text, so an empty box just gets the caret.
    /// </summary>
    private void TrySelect(TextBox txt)
    {
      if (!string.IsNullOrEmpty(txt.Text))
      {
        txt.SelectAll();
      }
    }

    private void txtNameHtml_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
      {
        FocusManager.SetFocusedElement(tabHtml, this.txtNameHtml);
        TrySelect(this.txtNameHtml);
      }
    }

    private void txtNameXml_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
      {
        FocusManager.SetFocusedElement(tabXml, this.txtNameXml);
        TrySelect(this.txtNameXml);
      }
    }
    #endregion

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      TrySelect(txtCloudPublicationName);
      SetTranslation();
    }

    private void SetTranslation()
    {
    }

    /// <summary>
    /// The password panel is shown only while protection is checked.
    /// </summary>
    private void chkProtectWithPassword_Checked(object sender, RoutedEventArgs e)
    {
      panelPassword.Visibility = System.Windows.Visibility.Visible;
    }

    private void chkProtectWithPassword_Unchecked(object sender, RoutedEventArgs e)
    {
      panelPassword.Visibility = System.Windows.Visibility.Collapsed;
    }

  }

  public partial class Publisher : Window, INPCExternal, StoreUi.Publisher
  {

    /// <summary>
    /// Wraps a cloud template for the binding that lists templates.
    /// </summary>
    public class TemplateDataItem
    {
      public CloudPublishTemplate Template { get; set; }

      public TemplateDataItem(CloudPublishTemplate template)
      {
        Template = template;
      }
    }
  }
}
