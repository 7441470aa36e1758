using System.ComponentModel;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.UI;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    /// <summary>
    /// One check box of the tagging popup: whether the element carries the target, null when only
    /// some elements below it do. Dirty once the box differs from the state it opened with.
    /// </summary>
    public class TagTargetsViewModel : INotifyPropertyChanged
    {
        private bool? _isChecked;
        private readonly bool? _isCheckedCopy;

        public TagTargetsViewModel(Target target, bool? isChecked)
        {
            Target = target;
            _isChecked = isChecked;
            _isCheckedCopy = isChecked;
        }

        public Target Target { get; }

        public FsproDocumentTreeElement TreeElement { get; set; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public bool Dirty => _isChecked != _isCheckedCopy;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
