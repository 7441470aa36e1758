using System;
using Microsoft.Office.Interop.Word;

namespace TorlaRio.FSPro.Word.Helpers
{
    /// <summary>
    /// For a using block in which the screen may stop updating: at its end Word updates the
    /// screen again as it did before, and redraws it.
    /// </summary>
    public class DocScreenRefresher : IDisposable
    {
        private readonly Application _application;
        private readonly bool _screenUpdating;

        public DocScreenRefresher(Application application)
        {
            _application = application;
            _screenUpdating = application.ScreenUpdating;
        }

        public void Dispose()
        {
            _application.ScreenUpdating = _screenUpdating;
            _application.ScreenRefresh();
        }
    }
}
