using System;
using System.ComponentModel;

namespace SharePoint.Integration.Lib
{
    /// <summary>
    /// Row of the search result table. Only InsertOrder and Selected raise PropertyChanged; the
    /// other columns do not notify, so a bound view will not refresh if they change.
    /// </summary>
    public class ResultRow : INotifyPropertyChanged
    {
        private int? _insertOrder;
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 'Order' column index in Result Table
        /// </summary>
        public int? InsertOrder
        {
            get { return _insertOrder; }
            set
            {
                _insertOrder = value;

                // Raised on every set, even when the value is unchanged; with no subscribers
                // nothing is raised.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("InsertOrder"));
            }
        }
        /// <summary>
        /// 'Selected' column boolean value
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;

                // The name passed must match the property name exactly for bindings to pick up the
                // change.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
            }
        }
        /// <summary>
        /// 'Title' string value
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// File URL 'path' string value
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// 'Author' column string value
        /// </summary>
        public string Author { get; internal set; }
        /// <summary>
        /// 'Size' numeric column value
        /// </summary>
        public double? Size { get; internal set; }
        /// <summary>
        /// 'Rank' numeric column value
        /// </summary>
        public double? Rank { get; internal set; }
        /// <summary>
        /// 'Modified' date column value
        /// </summary>
        public DateTime? LastModifiedTime { get; internal set; }
        /// <summary>
        /// 'FileName' string column value
        /// </summary>
        public string Filename { get; internal set; }
        /// <summary>
        /// 'Type' string column value
        /// </summary>
        public string Type { get; internal set; }
    }
}
