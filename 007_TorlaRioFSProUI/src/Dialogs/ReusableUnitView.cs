/*
 * Holds one reusable item for display: its name, type, user order and a Checked flag whose changes
 * are announced, so bound views follow the selection.
 */
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;
using System;
using System.ComponentModel;

namespace TorlaRio.FSPro.UI.Dialogs
{
    public class ReusableUnitView : INotifyPropertyChanged
    {
        private bool _checked;

        public ReusableItem ReusableItem { get; set; }
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // The event fires on every set, even when the value is unchanged.
                _checked = value;
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(Checked)));
                }
            }
        }
        public string Name { get; set; }
        /// <summary>
        /// Settable only from within this assembly.
        /// </summary>
        public ReusableItemType Type { get; internal set; }
        public int UserOrder { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
