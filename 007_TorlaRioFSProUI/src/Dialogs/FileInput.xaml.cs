/*
 * Defines WPF dialog windows that each collect one piece of user input: a name plus a target
 * folder for saving a reusable item, a plain text string, a name with a description checked
 * against existing names, a language choice, and deletion options. Each dialog exposes its values
 * through public properties that callers read after it closes. OK sets DialogResult to true only
 * after the dialog's own checks pass, and Cancel closes without setting it. Titles and labels come
 * from translation keys built from the purpose enum, with the designer text as the fallback.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;
using TorlaRio.Core.UI;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI.Themes;

namespace TorlaRio.FSPro.UI.Dialogs
{
	public partial class FileInput : Window
	{
		private FSPro5Settings settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
		/// <summary>
		/// Characters rejected in the target path: the platform's invalid path characters plus '*',
		/// '?' and the double quote.
		/// </summary>
		private static readonly char[] _invalidPathChars = Path.GetInvalidPathChars()
			.Concat(new[] { '*', '"', '?' })
			.ToArray();

		private string _path;

		public FileInput(InputPurpose purpose, string input = "")
		{
			InitializeComponent();
			if (!UIMgr.IsSilent) UIMgr.Inst.InitWindow(this, false);
			Background = ThemeManager.BackColor2;

			// TitleTranslation Override
			Title = TranslationHelper.GetTranslation("Windows.Input.Titles." + purpose.ToString(), Title);
			// LabelTranslation Override
			lblMessage.Text = TranslationHelper.GetTranslation("Windows.Input.Messages." + purpose.ToString(), lblMessage.Text);

			// fallback when translation fails
			if (Title == "")
			{
				// Only the reusable section, chapter and part purposes get hard-coded English
				// text; any other purpose keeps the empty title.
				if (InputPurpose.SaveAsReusableSection == purpose)
				{
					Title = "Save Reusable Section";
					lblMessage.Text = "Section Name";
				}
				if (InputPurpose.SaveAsReusableChapter == purpose)
				{
					Title = "Save Reusable Chapter";
					lblMessage.Text = "Chapter Name";
				}
				if (InputPurpose.SaveAsReusablePart == purpose)
				{
					Title = "Save Reusable Part";
					lblMessage.Text = "Part Name";
				}
			}

			// The target folder sits under the local store location: a subfolder named Map for
			// SaveAsReusableMap and Block for every other purpose. It is fixed here and is not
			// derived from the typed text.
			_path = Path.Combine(
				StoreRegistry.LocationOf(StoreLocation.Local),
				InputPurpose.SaveAsReusableMap == purpose ? "Map" : "Block"
				);

			// An empty default leaves the designer's text box content in place.
			if (!string.IsNullOrEmpty(input)) txtInput.Text = input;

			WindowsHelper.SetWordOwner(this);
		}

		public string InputText => txtInput.Text;
		public string CustomPath => _path;

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(InputText))
			{
				UIMessages.NoName.Show();
			}
			else
			{
				string p = CustomPath;
				if (p != null)
				{
					// Intersect yields the distinct characters that the path shares with the
					// rejected set, so a single match is enough to keep the dialog open.
					if (p.Intersect(_invalidPathChars).Count() > 0)
					{
						UIMessages.PathHasInvalidChars.Show();
						return;
					}

					// A path with no drive or root, such as Block on its own, shows NoRoot and
					// keeps the dialog open.
					if (!Path.IsPathRooted(p))
					{
						UIMessages.NoRoot.Show();
						return;
					}
				}

				// This is reached only when the text is non-empty and any path has passed both
				// checks, so callers can read InputText and CustomPath once ShowDialog returns
				// true.
				DialogResult = true;
				Close();
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// DialogResult stays unset, so ShowDialog returns false.
			Close();
		}
	}

	[Obsolete]
	public partial class LanguagePicker : Window
	{
		public LanguagePicker()
		{
			InitializeComponent();
			ThemeManager.ApplyBgd(this);
			UIMgr.Inst.InitWindow(this, true);

			System.Collections.Generic.List<TranslationInfo> langs = TranslationHelper.AvailableLanguagesAsInfo();
			cmb_languages.ItemsSource = langs;
			// This preselects the third entry, so the list must hold at least three languages.
			cmb_languages.SelectedItem = langs[2];

			DataContext = this;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			Language lang = ((TranslationInfo)cmb_languages.SelectedItem).Language;

			// Settings are read fresh and saved at once, with only the language code changed.
			FSPro5Settings settings = StoreHelper.ReadOrDefault<FSPro5Settings>();
			settings.Language = lang.Code;
			StoreHelper.Save(settings);

			DialogResult = true;
			Close();
		}
	}

	[Obsolete]
	public partial class DeleteFeatures : Window, UIData.DeleteFeatures
	{
		public DeleteFeatures()
		{
			InitializeComponent();
			lstElement.ItemsSource = EnumTranslator.GetEnumTexts<DeletionElement>();
			lstContinues.ItemsSource = EnumTranslator.GetEnumTexts<DeletionContinues>();

			DataContext = this;
		}

		/// <summary>
		/// These are nullable, so they stay null until something assigns a value, and a caller must
		/// handle null after OK.
		/// </summary>
		public DeletionElement? Element { get; set; }
		public DeletionContinues? Continues { get; set; }

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}

	[Obsolete]
	public partial class Input : Window
	{
		public Input(InputPurpose purpose, string input = "")
		{
			InitializeComponent();
			if (!UIMgr.IsSilent) UIMgr.Inst.InitWindow(this, true);

			// TitleTranslation Override
			Title = TranslationHelper.GetTranslation("Windows.Input.Titles." + purpose.ToString(), Title);
			// LabelTranslation Override
			lblMessage.Text = TranslationHelper.GetTranslation("Windows.Input.Messages." + purpose.ToString(), lblMessage.Text);

			if (!string.IsNullOrEmpty(input))
			{
				txtInput.Text = input;
			}
		}

		public string InputText => txtInput.Text;

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(InputText))
			{
				UIMessages.NoName.Show();
			}
			else
			{
				DialogResult = true;
				Close();
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
	
	[Obsolete]
	public partial class Name : Window
	{
		public static readonly DependencyProperty NameTextProperty = DependencyProperty.Register(
			nameof(NameText),
			typeof(string),
			typeof(Name),
			new FrameworkPropertyMetadata(string.Empty, OnUriChanged));

		public static readonly DependencyProperty IsValidNameTextProperty = DependencyProperty.Register(
			nameof(IsValidNameText),
			typeof(bool),
			typeof(Name),
			new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Because this field is static, every Name window shares it, and the change callback
		/// checks against the list passed to the most recently constructed window.
		/// </summary>
		private static string[] _existingNames;

		public Name(
			NamePurpose purpose,
			string name = "",
			string description = "",
			string[] existingNames = null)
		{
			InitializeComponent();
			_existingNames = existingNames ?? new string[0];
			// Translation runs whenever the UI is not silent, and for the Table purpose even in
			// silent mode.
			if (!UIMgr.IsSilent || purpose == NamePurpose.Table)
			{
				UITranslator.TranslateWindow(this);
			}

			ThemeManager.ApplyToWindow(this);

			if (purpose != default(NamePurpose))
			{
				// Without a translation, the title falls back to the purpose name plus " Name", so
				// Table gives "Table Name".
				Title = TranslationHelper.GetTranslation("Windows.Name.Titles." + purpose.ToString(), purpose.ToString() + " Name");
			}

			// we need this so that existing names show up as invalid from the start
			NameText = name;

			txtDesc.Text = description;
		}

		public string DescriptionText => txtDesc.Text;

		public string NameText
		{
			get => (string)GetValue(NameTextProperty);
			set => SetValue(NameTextProperty, value);
		}

		public bool IsValidNameText
		{
			get => (bool)GetValue(IsValidNameTextProperty);
			set => SetValue(IsValidNameTextProperty, value);
		}

		private static void OnUriChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var newValue = (string)e.NewValue;

			// Any value missing from the existing list counts as valid, so an empty string is
			// valid here unless the list contains it.
			if (d is Name name)
			{
				// allow empty names, but prevent duplicates
				name.IsValidNameText = !_existingNames.Contains(newValue);
			}
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			// An empty name shows NoName and leaves the window open.
			if (string.IsNullOrEmpty(NameText))
			{
				UIMessages.NoName.Show();
			}
			else
			{
				DialogResult = true;
				Close();
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
