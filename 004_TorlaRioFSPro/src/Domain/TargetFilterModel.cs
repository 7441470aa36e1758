/*
 * Keeps the user's target filter for a document. TargetFilter stores the applied selection as XML
 * of target ids in a Word document variable. It mirrors each target of the assigned TargetManager
 * as a selectable item, and ApplyFilter turns the item ticks into a new applied selection.
 * TargetManager must be assigned before any items exist, and ticks stay pending until they are
 * applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Interop.Word;
using TorlaRio.Core;
using TorlaRio.Core.Store;

namespace TorlaRio.FSPro.Domain
{
    public enum SearchType
    {
        ByName,
        ByNameAndSuffix,
        EndsWith,
        LongestStartsWith,
        Strict
    }

	public interface ITargetFilter : INotifyPropertyChanged
	{
		TrulyObservableCollection<TargetFilterItemModel> FilterItems { get; }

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

	/// <summary>
	/// The targets the user filters the document by. The selection is kept in a document variable
	/// as a list of target ids; FilterItems holds one item per target of the TargetManager.
	/// </summary>
	public class TargetFilter : ITargetFilter
	{
		private const string FilterVariableName = "FSPROTargetFilter";

		private readonly Variables _variables;
		private ITargetManager _targetManager;
		private bool _enabled;

		public TargetFilter(Variables variables, bool enabled)
		{
			_variables = variables;
			_enabled = enabled;
			var variable = variables.FindVariable(FilterVariableName);
			// A missing variable means no filter has been applied yet.
			SelectedTargets = variable == null ? new List<Guid>() : StoreHelper.FromXml<List<Guid>>(variable.Value);
			// Re-raises the button states whenever the item collection changes, including on each
			// reload.
			FilterItems.CollectionChanged += (s, e) =>
			{
				RaisePropertyChanged(nameof(IsApplyFilterButtonEnabled));
				RaisePropertyChanged(nameof(IsClearFilterButtonEnabled));
			};
		}

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler FilterApplied;

		public ITargetManager TargetManager
		{
			get { return _targetManager; }
			set
			{
				_targetManager = value;
				// Any load or change of targets rebuilds the items; the value must not be null.
				_targetManager.TargetsLoaded += (s, e) => LoadItems();
				_targetManager.TargetsChanged += (s, e) => LoadItems();
				LoadItems();
			}
		}

		public TrulyObservableCollection<TargetFilterItemModel> FilterItems { get; } = new TrulyObservableCollection<TargetFilterItemModel>();

		public List<Guid> SelectedTargets { get; private set; }

		/// <summary>
		/// Lists the titles of items in the applied selection, not the pending ticks, e.g. applied
		/// targets A and C give A, C.
		/// </summary>
		public string FilterText => string.Join(", ", FilterItems.Where(i => SelectedTargets.Contains(i.Target.Id)).Select(i => i.Title));

		public bool IsApplyFilterButtonEnabled => FilterItems.Any(i => i.Dirty);

		public bool IsClearFilterButtonEnabled => FilterItems.Any(i => i.IsSelected);

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				RaisePropertyChanged(nameof(Enabled));
			}
		}

		/// <summary>
		/// Takes the selected items as the filter. Without force nothing happens while no target
		/// is selected.
		/// </summary>
		public void ApplyFilter(bool force = false)
		{
			// The guard reads the last applied SelectedTargets, not the items' IsSelected flags.
			if (!force && SelectedTargets.Count == 0)
				return;
			// Each edit is committed before IsSelected is read.
			foreach (var item in FilterItems)
				item.CommitEdit();
			SelectedTargets = FilterItems.Where(i => i.IsSelected).Select(i => i.Target.Id).ToList();
			// Save writes nothing while the filter is disabled, but the events below still fire.
			Save();
			RaisePropertyChanged(nameof(SelectedTargets));
			RaisePropertyChanged(nameof(FilterText));
			RaisePropertyChanged(nameof(IsApplyFilterButtonEnabled));
			FilterApplied?.Invoke(this, EventArgs.Empty);
		}

		public void ClearFilter()
		{
			foreach (var item in FilterItems)
				item.IsSelected = false;
		}

		public void ResetFilter()
		{
			ClearFilter();
			// Force makes an empty selection still get applied, saved and announced.
			ApplyFilter(true);
		}

		/// <summary>
		/// Drops selected ids whose target no longer exists.
		/// </summary>
		public void FixDocument()
		{
			if (_targetManager == null)
				return;
			// Keeps the order of the ids; e.g. three ids where one target was deleted leave two,
			// which are then saved, while an unchanged list writes nothing.
			var known = SelectedTargets.Where(id => _targetManager.Targets.Any(t => t.Id == id)).ToList();
			if (known.Count == SelectedTargets.Count)
				return;
			SelectedTargets = known;
			Save();
			RaisePropertyChanged(nameof(SelectedTargets));
		}

		public void Save()
		{
			if (!Enabled)
				return;
			_variables.SetVariableValue(FilterVariableName, StoreHelper.ToXml(SelectedTargets));
		}

		private void LoadItems()
		{
			// Rebuilds from scratch, so pending ticks are lost and each item starts from whether
			// its id is in the applied selection.
			FilterItems.Clear();
			foreach (var target in _targetManager.Targets)
				FilterItems.Add(new TargetFilterItemModel(SelectedTargets.Contains(target.Id)) { Target = target });
		}

		private void RaisePropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
