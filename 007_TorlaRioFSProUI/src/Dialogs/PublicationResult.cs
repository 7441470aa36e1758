using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TorlaRio.Core.I18n;
using TorlaRio.FSPro.Publish;

namespace TorlaRio.FSPro.UI.Dialogs
{
    /// <summary>
    /// Tells the outcome of a cloud publication: the address of the published document, or that
    /// the upload failed.
    /// </summary>
    public class PublicationResult : Window
    {
        private readonly TextBlock _text = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
        private RequestResult<string> _uploadInfo;

        public PublicationResult()
        {
            Title = "FS Pro";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            var ok = new Button { Content = TranslationHelper.GetTranslation("Common.Controls.btnOK", "OK"), IsDefault = true, IsCancel = true, MinWidth = 75, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => DialogResult = true;
            var panel = new StackPanel();
            panel.Children.Add(_text);
            panel.Children.Add(ok);
            Content = panel;
        }

        public RequestResult<string> UploadInfo
        {
            get { return _uploadInfo; }
            set
            {
                _uploadInfo = value;
                // Clearing first lets a second assignment replace the message instead of adding to
                // it.
                _text.Inlines.Clear();
                // Only an OK status with a non-empty result shows the address; anything else, null
                // included, takes the failure text.
                if (value != null && value.ResultStatus == RequestResultStatus.OK && !string.IsNullOrEmpty(value.Result))
                {
                    var link = new Hyperlink(new Run(value.Result)) { NavigateUri = new System.Uri(value.Result) };
                    // A Hyperlink in a plain Window does not navigate by itself, so the address is
                    // handed to the system to open.
                    link.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);
                    _text.Inlines.Add(new Run(TranslationHelper.GetTranslation("Controls.PublicationResult.txtPublished", "The document was published to ")));
                    _text.Inlines.Add(link);
                }
                else
                {
                    // "XX" in the translated text becomes the status name, or the "no answer" text
                    // when there was no result at all.
                    _text.Inlines.Add(new Run(TranslationHelper.GetTranslation("Controls.PublicationResult.txtNotPublished", "The document could not be published (XX).").Replace("XX", value == null ? TranslationHelper.GetTranslation("Controls.PublicationResult.txtNoAnswer", "no answer") : value.ResultStatus.ToString())));
                }
            }
        }
    }
}
