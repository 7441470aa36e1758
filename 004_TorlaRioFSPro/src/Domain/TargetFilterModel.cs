using System;
using System.Collections.Generic;
using System.ComponentModel;
using TorlaRio.Core;

namespace TorlaRio.FSPro.Domain
{
    public enum SearchType
    {
        ByName,
        ByNameAndSuffix
    }

	/// <summary>
	/// Exposes filter state for binding through property change notifications.
	/// </summary>
	public interface ITargetFilter : INotifyPropertyChanged
	{
		TrulyObservableCollection<TargetFilterItemModel> FilterItems { get; }

		/// <summary>
		/// Passing force applies the filter even when it would otherwise be skipped.
		/// </summary>
		void ApplyFilter(bool force = false);
		void FixDocument();

		List<Guid> SelectedTargets { get; }
		void ResetFilter();
		string FilterText { get; }
		bool IsApplyFilterButtonEnabled { get; }
		bool IsClearFilterButtonEnabled { get; }
		event EventHandler FilterApplied;
		void ClearFilter();

		bool Enabled { get; set;}

		void Save();
	}
}
