using TorlaRio.Core.Store;

namespace TorlaRio.FSPro.UI.ViewModels
{
    /// <summary>
    /// The insert-video window's data: the URL typed in, and whether the check of that URL is
    /// running or has failed.
    /// </summary>
    public class InsertWebVideoViewModel : NPCBase
    {
        private string _url;
        private bool _showCheckUrl;
        private bool _showError;

        public string Url
        {
            get { return _url; }
            set { _url = value; this.OnPropertyChanged(nameof(Url)); }
        }

        public bool ShowCheckUrl
        {
            get { return _showCheckUrl; }
            set { _showCheckUrl = value; this.OnPropertyChanged(nameof(ShowCheckUrl)); }
        }

        public bool ShowError
        {
            get { return _showError; }
            set { _showError = value; this.OnPropertyChanged(nameof(ShowError)); }
        }
    }
}
