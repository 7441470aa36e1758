/*
 * Pairs a Target with a selection flag for a filter list and raises PropertyChanged when the flag
 * changes. A snapshot of the flag lets callers detect, cancel or accept edits: BeginEdit and
 * CommitEdit copy the flag into the snapshot, and CancelEdit restores it.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using TorlaRio.FSPro.Store;
using System;

namespace TorlaRio.FSPro.Domain
{
    [Serializable]
    public class TargetFilterItemModel : INotifyPropertyChanged
    {
        #region Constructors
        public TargetFilterItemModel(bool selected)
        {
            _isSelected = selected;
            // Matching the snapshot to the initial flag makes a new item start out not Dirty.
            _isSelectedCopy = selected; 
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reads through Target, so Target must be set before Title is read.
        /// </summary>
        public string Title => Target.Name;

        public Target Target { get; set; }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        /// <summary>
        /// True only while the flag differs from the snapshot, such as a snapshot of false with the
        /// flag now true.
        /// </summary>
        [XmlIgnore()]
        public bool Dirty => !(_isSelected == _isSelectedCopy);
        #endregion

        #region IEditableObject
        bool _isSelectedCopy;

        public void BeginEdit()
        {
            _isSelectedCopy = _isSelected;
        }

        public void CancelEdit()
        {
            // Goes through the property rather than the field so listeners are notified of the
            // rollback.
            IsSelected = _isSelectedCopy;
        }

        public void CommitEdit()
        {
            _isSelectedCopy = _isSelected;
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// The field target puts NonSerialized on the event's backing field, so binary
        /// serialization skips its subscribers.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
