/*
 * A dialog that asks for a new style set name and checks it through IDataErrorInfo against the
 * existing names passed to the constructor. NewName is a dependency property, so bindings to it
 * pick up the indexer's validation messages. The OK and Cancel buttons only set DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO;
using TorlaRio.Core.I18n;

namespace TorlaRio.FSPro.UI.Admin
{
	/// <summary>
	/// Interaction logic for NewStyleNameSetForm.xaml
	/// </summary>
	[Obsolete]
	public partial class NewStyleNameSetForm : Window, System.ComponentModel.IDataErrorInfo
	{
		public static readonly DependencyProperty NewNameProperty =
			DependencyProperty.Register("NewName", typeof(string), typeof(NewStyleNameSetForm),
				new PropertyMetadata(null));
		
		/// <summary>
		/// These are the names already in use, and NewName may not match any of them.
		/// </summary>
		string[] allNames;
		public NewStyleNameSetForm(string[] allNames)
		{
			InitializeComponent();
			this.allNames = allNames;
		}
		public string NewName
		{
			get { return (string)GetValue(NewNameProperty); }
			set { SetValue(NewNameProperty, value); }
		}

		public string Error
		{
			get { return string.Empty; }
		}

		public string this[string columnName]
		{
			get
			{
				// The checks run in order and only the first failure is reported: empty, then an
				// exact case-sensitive match in allNames, then characters not allowed in file
				// names. Any other property name gives an empty string, which means valid.
				string result = string.Empty;
				switch (columnName)
				{
					case "NewName":
						if (string.IsNullOrEmpty(NewName))
						{
							result = ValidationErrorFieldIsEmpty;
						}
						else if (allNames.Contains(NewName))
						{
							result = ValidationErrorSpecifiedNameAlreadyExists;
						}
					    else if (this.ContainsInvalidCharacter(this.NewName))
					    {
					        result = this.ValidationContainsInvalidCharacters;
					    }
					    break;
				}
				return result;
			}
		}
		
		private bool ContainsInvalidCharacter(string text)
		{
			// The indexer calls this only after it has ruled out null or empty text.
			var invalidChars = new string(Path.GetInvalidFileNameChars());
			foreach (var character in invalidChars)
			{
				if (text.Contains(character))
				{
					return true;
				}
			}
			return false;
		}

		public string ValidationErrorFieldIsEmpty
		{
			get { return Translations.FieldIsEmpty.Text; }
		}

		public string ValidationErrorSpecifiedNameAlreadyExists
		{
			get { return Translations.SpecifiedNameAlreadyExists.Text; }
		}

		public string ValidationContainsInvalidCharacters
		{
			get { return Translations.ContainsInvalidCharacters.Text; }
		}

		#region EventHandlers
		private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void NewStyleNameSetForm_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Both strings are looked up by key, with the second argument passed as the default
			// text.
			Title = TranslationHelper.GetTranslation("Windows.NewStyleNameSetForm", "New Style Set Name");
			txtBlockNewName.Text = TranslationHelper.GetTranslation("Windows.NewStyleNameSetForm.txtBlockNewName", "New name");
		}
		#endregion
	}
}
