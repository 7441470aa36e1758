/*
 * Builds a checklist popup of every target in TargetManager for one tree element. Each row's
 * tri-state check comes from the element's visual targets: absent is unchecked, transparent is
 * indeterminate, and opaque is checked. Ticking or unticking a row pushes the target down through
 * descendants that can have targets. It then rebuilds the aggregate visual targets of inner nodes
 * bottom-up and walks up to the root so ancestors show partial or full coverage, with
 * BatchTargetsListChangedEvent set while this runs and TargetsUpdated raised afterwards. Closing
 * saves the manager only if a row is Dirty. TreeElement and TargetManager must be set before Open,
 * and TargetFilter before any check change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;
using TorlaRio.FSPro.TargetManager;
using TorlaRio.FSPro.UI;

namespace TorlaRio.FSPro.TargetManagerOutline {
	/// <summary>
	/// Interaction logic for TagTargetsPopup.xaml
	/// </summary>
	public partial class TagTargetsPopup : UserControl {
		/// <summary>
		/// Reads and stores the settings that decide whether the welcome popup appears before the
		/// manage-targets window.
		/// </summary>
		private TargetManagerController _targetManagerController;
		/// <summary>
		/// Raised after a check change has been propagated, carrying the affected target id.
		/// </summary>
		public event EventHandler<Guid> TargetsUpdated;
		/// <summary>
		/// One-shot callback: Popup_Closed invokes it and then clears it, so it must be assigned
		/// again before each open if it is still needed.
		/// </summary>
		public Action OnClose { get; set; }
		public ITargetManager TargetManager { get; set; }
		public ITargetFilter TargetFilter { get; set; }
		public FsproDocumentTreeElement TreeElement { get; internal set; }
		public TagTargetsPopup() {
			InitializeComponent();
			_targetManagerController = new TargetManagerController();
		}

		public void Open() {
			var tagTargets = new ObservableCollection<TagTargetsViewModel>();
			// The cast requires the view's source to be an ObservableCollection of VisualTarget;
			// any other source throws InvalidCastException.
			var visualTargets = (ObservableCollection<VisualTarget>)TreeElement.DocElement.VisualTargets.SourceCollection;
			if(visualTargets.Count == 0) {
				foreach(var target in TargetManager.Targets) {
						var tvm = new TagTargetsViewModel(target, false);
						tvm.IsChecked = false;
						tvm.TreeElement = TreeElement;
						// The handler is attached only after IsChecked is initialised, so building
						// the rows never triggers propagation.
						tvm.PropertyChanged += Tvm_PropertyChanged;
						tagTargets.Add(tvm);
				}
			} else {
				foreach(var target in TargetManager.Targets) {
					bool? isChecked = false;
					//Set has Target value
					var visualTargetItem = visualTargets.Where(at => at.Target.Id == target.Id).FirstOrDefault();
					// A transparent entry means only some descendants carry the target, shown as
					// null (indeterminate); an opaque entry means full coverage.
					if(visualTargetItem != null) {
						if(visualTargetItem.Transparent) {
							isChecked = null;
						}else {
							isChecked = true;
						}

					}
					var tvm = new TagTargetsViewModel(target, isChecked);
					tvm.TreeElement = TreeElement;
					tvm.PropertyChanged += Tvm_PropertyChanged;
					tagTargets.Add(tvm);
				}
			}
			// The rows are kept as DataContext so Popup_Closed can read them back.
			popup.DataContext = tagTargets;
			popup.IsOpen = true;
		}
		private void Popup_Closed(object sender, EventArgs e) {
			ObservableCollection<TagTargetsViewModel> targetsVM = (ObservableCollection<TagTargetsViewModel>)popup.DataContext;
			// Unchanged popups skip the save entirely.
			if(targetsVM.Where(t => t.Dirty).Any()) {
				TargetManager.Save();
			}
			OnClose?.Invoke();
			OnClose = null;
		}
		/// <summary>
		/// Elements without assignable children get an opaque visual target and a recomputed hidden
		/// icon. Elements with assignable children are collected into parents in pre-order, so the
		/// caller can rebuild them deepest-first by iterating in reverse.
		/// </summary>
		private void AssignTargetsRecursive(FsproDocumentTreeElement treeElement, Guid targetId, List<FsproDocumentTreeElement> parents) {
			if(!treeElement.HasAssignableForTargetsChildren) {
				bool showAdornment = true;
				var selectTargetIds = TargetFilter.SelectedTargets;
				// Adds the entry only when it is missing, so repeated checks never duplicate a
				// target.
				if(!treeElement.DocElement.VisualTargets.SourceCollection.OfType<VisualTarget>().Where(t => t.Target.Id == targetId).Any()) {
					var target = TargetManager.Targets.Where(t => t.Id == targetId).FirstOrDefault();
					// An id no longer in TargetManager.Targets is skipped without adding anything.
					if(target != null) {
						VisualTarget visualTarget = new VisualTarget();
						visualTarget.Transparent = false;
						visualTarget.Target = target;
						treeElement.DocElement.VisualTargets.AddNewItem(visualTarget);
						treeElement.DocElement.VisualTargets.CommitNew();
					}
				}
				// With no filter selection the icon is hidden. Otherwise it is hidden when the
				// element carries any selected target, e.g. filter {A} and element now tagged A
				// gives Hidden.
				if(selectTargetIds.Count == 0) {
					showAdornment = false;
				} else {
					if(treeElement.DocElement.VisualTargets.SourceCollection.OfType<VisualTarget>().Where(t => selectTargetIds.Contains(t.Target.Id)).Any()) {
						showAdornment = false;
					}
				}
				treeElement.DocElement.HiddenIconVisibility = showAdornment ? Visibility.Visible : Visibility.Hidden;
				// Low-level children copy the element's icon visibility directly.
				if(treeElement.HasLowLevelChildren) {
					foreach(FsproDocumentTreeElement child in treeElement.Children) {
						child.DocElement.HiddenIconVisibility = treeElement.DocElement.HiddenIconVisibility;
					}
				}
			} else {
				parents.Add(treeElement);
			}

			// Descends only through children flagged CanHaveTargets, adding the target to each
			// child's assigned list before recursing.
			foreach(FsproDocumentTreeElement child in treeElement.Children) {
				if(child.CanHaveTargets) {
					var list = child.DocElement.AssignedTargetsListId;
					TargetManager.AddTargetToList(list, targetId);
					AssignTargetsRecursive(child, targetId, parents);

				}
			}
		}
		/// <summary>
		/// Mirror of AssignTargetsRecursive, except that the entry is removed at every level,
		/// including elements with assignable children whose aggregate is rebuilt afterwards.
		/// </summary>
		private void RemoveTargetsRecursive(FsproDocumentTreeElement treeElement, Guid targetId, List<FsproDocumentTreeElement> parents) {
			VisualTarget visualTarget = treeElement.DocElement.VisualTargets.SourceCollection.OfType<VisualTarget>().Where(t => t.Target.Id == targetId).FirstOrDefault();
			if(visualTarget != null) {
				treeElement.DocElement.VisualTargets.Remove(visualTarget);
			}

			if(treeElement.HasAssignableForTargetsChildren) {
				parents.Add(treeElement);
			} else {
				bool showAdornment = true;
				var selectTargetIds = TargetFilter.SelectedTargets;
				if(selectTargetIds.Count == 0) {
					showAdornment = false;
				} else {
					if(treeElement.DocElement.VisualTargets.SourceCollection.OfType<VisualTarget>().Where(t => selectTargetIds.Contains(t.Target.Id)).Any()) {
						showAdornment = false;
					} else if(treeElement.DocElement.VisualTargets.Count == 0) {
						showAdornment = false;
					}
				}
				treeElement.DocElement.HiddenIconVisibility = showAdornment ? Visibility.Visible : Visibility.Hidden;
				if(treeElement.HasLowLevelChildren) {
					foreach(FsproDocumentTreeElement child in treeElement.Children) {
						child.DocElement.HiddenIconVisibility = treeElement.DocElement.HiddenIconVisibility;
					}
				}
			}
			foreach(FsproDocumentTreeElement child in treeElement.Children) {
				if(child.CanHaveTargets) {
					var list = child.DocElement.AssignedTargetsListId;
					TargetManager.RemoveTargetFromList(list, targetId);
					RemoveTargetsRecursive(child, targetId, parents);
				}
			}
		}
		/// <summary>
		/// Only IsChecked changes are handled; the batch flag is set for the whole propagation and
		/// cleared before TargetsUpdated fires.
		/// </summary>
		void Tvm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if(e.PropertyName == "IsChecked") {
				TagTargetsViewModel tvm = (TagTargetsViewModel)sender;
				TargetManager.BatchTargetsListChangedEvent = true;
				// Both false and null take the remove branch.
				if(tvm.IsChecked == true) {
					// The element's own list is keyed by DocElement.Guid, while descendants use
					// AssignedTargetsListId.
					TargetManager.AddTargetToList(tvm.TreeElement.DocElement.Guid, tvm.Target.Id);
					List<FsproDocumentTreeElement> parents = new List<FsproDocumentTreeElement>();
					AssignTargetsRecursive(tvm.TreeElement, tvm.Target.Id, parents);
					// The parents list holds each parent before its children, so walking it
					// backwards rebuilds the deepest nodes first and each sees already-updated
					// children.
					for(int i = parents.Count - 1; i >= 0; i--) {
						FsproDocumentTreeElement par = parents[i];
						UpdateNodesWithChildren(par);
					}

					// Recomputes the ancestors above the element itself, up to the root.
					UpdateParents(tvm.TreeElement);
				} else {
					TargetManager.RemoveTargetFromList(tvm.TreeElement.DocElement.Guid, tvm.Target.Id);
					List<FsproDocumentTreeElement> parents = new List<FsproDocumentTreeElement>();
					RemoveTargetsRecursive(tvm.TreeElement, tvm.Target.Id, parents);
					for(int i = parents.Count - 1; i >= 0; i--) {
						FsproDocumentTreeElement par = parents[i];
						UpdateNodesWithChildren(par);
					}

					UpdateParents(tvm.TreeElement);
				}
				TargetManager.BatchTargetsListChangedEvent = false;
				TargetsUpdated?.Invoke(this, tvm.Target.Id);

			}
		}
		/// <summary>
		/// Counts opaque entries per target id across the direct children. A target that is opaque
		/// in every child becomes opaque here, and any other target becomes transparent. E.g. 3
		/// children with target A opaque in 2 and transparent in 1 gives a count of 2, which is not
		/// 3, so A is transparent.
		/// </summary>
		private void UpdateNodesWithChildren(FsproDocumentTreeElement element) {
			Dictionary<Guid, int> targetList = new Dictionary<Guid, int>();
			foreach(FsproDocumentTreeElement child in element.Children) {
				foreach(VisualTarget visualTarget in child.DocElement.VisualTargets) {
					if(!targetList.ContainsKey(visualTarget.Target.Id)) {
						targetList.Add(visualTarget.Target.Id, 0);
					}
					if(!visualTarget.Transparent) {
						targetList[visualTarget.Target.Id] = targetList[visualTarget.Target.Id] + 1;
					}
				}
			}
			((ObservableCollection<VisualTarget>)element.DocElement.VisualTargets.SourceCollection).Clear();
			foreach(Guid targetId in targetList.Keys) {
				VisualTarget tempVisualTarget = new VisualTarget();
				tempVisualTarget.Target = TargetManager.Targets.Where(t => t.Id == targetId).FirstOrDefault();
				// Children.Count includes every child, so a child lacking the target keeps the
				// aggregate transparent.
				if(targetList[targetId] == element.Children.Count) {
					tempVisualTarget.Transparent = false;
				} else {
					tempVisualTarget.Transparent = true;
				}
				element.DocElement.VisualTargets.AddNewItem(tempVisualTarget);
				element.DocElement.VisualTargets.CommitNew();
			}
			// Hidden if any child's icon is Hidden; with no children Any() is false, so the icon
			// becomes Visible.
			element.DocElement.HiddenIconVisibility = element.Children.OfType<FsproDocumentTreeElement>().Where(c => c.DocElement.HiddenIconVisibility == Visibility.Hidden).Any() ? Visibility.Hidden : Visibility.Visible;
		}
		/// <summary>
		/// Recurses through Parent until null; each parent must be an FsproDocumentTreeElement or
		/// the cast throws.
		/// </summary>
		private void UpdateParents(FsproDocumentTreeElement treeElement) {
			if(treeElement.Parent != null) {
				UpdateNodesWithChildren((FsproDocumentTreeElement)treeElement.Parent);
				UpdateParents((FsproDocumentTreeElement)treeElement.Parent);
			}
		}

		/// <summary>
		/// The welcome popup appears when the manager is disabled or the setting asks for it. If
		/// the manager is enabled after it closes, the setting is turned off and stored. The
		/// manager window opens only while enabled.
		/// </summary>
		private void btnManageTargets_Click(object sender, RoutedEventArgs e) {
			var settings = _targetManagerController.GetTargetManagerSettings();
			if(!TargetManager.Enabled || settings.ShowTargetManagerPopup) {
				var popup = new TargetManagerWelcomePopup();
				popup.TargetManagerEnabled = TargetManager.Enabled;
				popup.ShowDialog();
				if(TargetManager.Enabled) {
					settings.ShowTargetManagerPopup = false;
					_targetManagerController.SetTargetManagerSettings(settings);
				}
			}
			if(TargetManager.Enabled) {
				var win = new TargetManagerWindow();
				win.TargetManager = this.TargetManager;
				win.ShowDialog();
			}
		}
	}
}
