using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.UI.Admin
{
    /// <summary>
    /// Lists the targets used in the document for the user to pick those to publish; the targets
    /// of the document's filter start out picked.
    /// </summary>
    public class TargetsSelectorForPublish : UserControl
    {
        private readonly ListBox _list = new ListBox { SelectionMode = SelectionMode.Multiple, DisplayMemberPath = "Target.Name", MaxHeight = 120 };
        private ITargetManager _targetManager;
        private ITargetFilter _targetFilter;

        public TargetsSelectorForPublish()
        {
            Content = _list;
        }

        public ITargetManager TargetManager
        {
            get { return _targetManager; }
            set { _targetManager = value; Fill(); }
        }

        public ITargetFilter TargetFilter
        {
            get { return _targetFilter; }
            set { _targetFilter = value; Fill(); }
        }

        public IEnumerable<VisualTarget> SelectedTargets => _list.SelectedItems.Cast<VisualTarget>().ToList();

        private void Fill()
        {
            _list.Items.Clear();
            if (_targetManager == null) return;
            foreach (var target in _targetManager.GetUsedTargets())
            {
                var item = new VisualTarget { Target = target };
                _list.Items.Add(item);
                if (_targetFilter != null && _targetFilter.SelectedTargets.Contains(target.Id))
                    _list.SelectedItems.Add(item);
            }
        }
    }
}
