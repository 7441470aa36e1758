using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Serialization;
using TorlaRio.Core.I18n;
using TorlaRio.Core.Store;

namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// One element of the document outline: its name, id and heading text, the errors found on it
    /// and the targets it is tagged with. Tag holds the paragraph the element was read from.
    /// </summary>
    public class DocElement : NPCBase
    {
        private string _content;

        /// <summary>
        /// The WPF-typed values are kept as object and int, so that loading an element does not
        /// load WPF; only the members that hand them out do.
        /// </summary>
        private object _visualTargets;
        private int _hiddenIconVisibility = (int)Visibility.Hidden;

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// The element's id, also the id of the list of targets assigned to it.
        /// </summary>
        [XmlAttribute]
        public string Guid { get; set; }

        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                this.OnPropertyChanged("Content");
            }
        }

        [XmlIgnore]
        public object Tag { get; set; }

        [XmlIgnore]
        public virtual string IconKey => IDHelper.KeyOf<DocElement>();

        /// <summary>
        /// Cleared on elements that the selected targets leave out of a publication.
        /// </summary>
        [XmlIgnore]
        public bool ToPublish { get; set; } = true;

        [XmlIgnore]
        public List<ValidationError> Errors { get; } = new List<ValidationError>();

        /// <summary>
        /// The elements below this one; none for an element that holds no others.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<DocElement> Children => Enumerable.Empty<DocElement>();

        [XmlIgnore]
        public bool HasErrors => Errors.Count > 0;

        [XmlIgnore]
        public string ErrorMessage => string.Join(Environment.NewLine, Errors.Select(e => e.Message));

        [XmlIgnore]
        public string AssignedTargetsListId => Guid;

        /// <summary>
        /// The targets of the element's list, filled in for a publication.
        /// </summary>
        [XmlIgnore]
        public List<Guid> AssignedTargetsList { get; } = new List<Guid>();

        /// <summary>
        /// The target badges shown on the element in the outline, over an
        /// ObservableCollection of VisualTarget.
        /// </summary>
        [XmlIgnore]
        public ListCollectionView VisualTargets
        {
            get
            {
                if (_visualTargets == null)
                    _visualTargets = new ListCollectionView(new ObservableCollection<VisualTarget>());
                return (ListCollectionView)_visualTargets;
            }
        }

        /// <summary>
        /// Visibility of the icon telling that the selected targets hide the element.
        /// </summary>
        [XmlIgnore]
        public Visibility HiddenIconVisibility
        {
            get { return (Visibility)_hiddenIconVisibility; }
            set
            {
                _hiddenIconVisibility = (int)value;
                this.OnPropertyChanged("HiddenIconVisibility");
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            ((INPCExternal)this).OnPropertyChanged(propertyName);
        }

        public void SetContent(string content)
        {
            Content = content;
        }

        public void AddError(AppMessage msg, params Translation[] args)
        {
            Errors.Add(args.Length == 0 ? new ValidationError(this, msg) : new ValidationError(this, msg, args));
        }

        /// <summary>
        /// Names the element where a scan found it, for example "Map 'Overview'".
        /// </summary>
        public string ScanLocationName()
        {
            return string.IsNullOrEmpty(Content) ? Name : string.Format("{0} '{1}'", Name, Content);
        }
    }
}
