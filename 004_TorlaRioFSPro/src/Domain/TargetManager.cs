/*
 * Keeps a collection of targets and named lists of target ids for one Word document. Load merges
 * targets read from the local data store with targets stored in document variables whose names
 * contain FSPROTarget_. The lists are read lazily from variables whose names contain
 * FSPROTargetsList_ on first access to TargetsListsDictionary. Removing a target from the
 * collection drops its id from every list. List edits raise TargetsListChanged at once, or queue
 * it while BatchTargetsListChangedEvent is true. Save writes local targets to a file, then
 * rewrites the document variables with the lists and the targets they use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using System.Collections.Specialized;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Store;
using TorlaRio.Core.Helpers;
using System.Xml.Serialization;
using Bookmark = Microsoft.Office.Interop.Word.Bookmark;

namespace TorlaRio.FSPro.Domain
{
    public class TargetManager : ITargetManager
    {
        #region Fields (6)

        /// <summary>
        /// Word document variables, read by Load and the lazy list load and rewritten by Save.
        /// </summary>
        private Microsoft.Office.Interop.Word.Variables _variables;


        private Store.Targets _targets = new Store.Targets();
        private TargetsListsDictionary _targetsListsDictionary;
        /// <summary>
        /// Checked by RaiseTargetsChanged; it is false only while the lists dictionary is being
        /// loaded.
        /// </summary>
        private bool _raiseEvents = true;
        /// <summary>
        /// Events queued while batching is on; they are raised together when batching is turned
        /// off.
        /// </summary>
        private List<TargetsListChangedEventArgs> _tlcEventsList = new List<TargetsListChangedEventArgs>();
        private bool _batchTargetsListChangedEvent = false;
        private const string TargetsListPrefix = "FSPROTargetsList_";
        private const string TargetPrefix = "FSPROTarget_";
        /// <summary>
        /// The field is static, so Enabled is shared by every TargetManager instance, though
        /// EnabledChanged is raised only on the instance whose setter ran.
        /// </summary>
        private static bool _tmEnabled;

        #endregion Fields

        #region Constructors (1)

        public TargetManager(Microsoft.Office.Interop.Word.Variables variables, bool enabled)
        {
            _variables = variables;
            // No outside handler can be attached yet, so EnabledChanged raised here reaches no
            // listener.
            this.Enabled = enabled;
            this.Targets.CollectionChanged += new NotifyCollectionChangedEventHandler(Targets_CollectionChanged);
        }

        #endregion Constructors

        #region Events (5)

        public event EventHandler TargetsLoaded;
        public event EventHandler<NotifyCollectionChangedEventArgs> TargetsChanged;
        public event EventHandler<List<TargetsListChangedEventArgs>> TargetsListChanged;
        public event EventHandler LoadFailed;
        public event EventHandler EnabledChanged;

        #endregion Events

        #region Properties (6)

        public bool Enabled
        {
            get { return _tmEnabled; }
            set 
            { 
                _tmEnabled = value;
                if (EnabledChanged != null)
                    EnabledChanged(this, EventArgs.Empty);
            }
        }

        public Store.Targets Targets
        {
            get { return _targets; }
        }

        public TorlaRio.FSPro.Domain.TargetsListsDictionary TargetsListsDictionary
        {
            get
            {
                // The dictionary is loaded only on first access; later edits stay in memory until
                // Save writes them back.
                if (_targetsListsDictionary == null)
                {
                    _raiseEvents = false;
                    _targetsListsDictionary = LoadTargetsListDictionary();
                    _raiseEvents = true;
                }
                return _targetsListsDictionary;
            }
        }

        private string GetTargetVarName(Guid id)
        {
            return string.Format("{0}{1}", TargetPrefix, id.ToString());
        }

        private TorlaRio.FSPro.Domain.TargetsListsDictionary LoadTargetsListDictionary()
        {
            TargetsListsDictionary dictionary = new TargetsListsDictionary();

            foreach (Variable v in _variables)
            {
                if (v.Name.Contains(TargetsListPrefix))
                {
                    // The list id is the second underscore-separated part, e.g.
                    // "FSPROTargetsList_abc" gives "abc"; an id that itself contains '_' is cut at
                    // that character.
                    var listId = v.Name.Split('_')[1];
                    // The value is an XML-serialized List<Guid>, the same form Save writes with
                    // StoreHelper.ToXml.
                    var targetIds = StoreHelper.FromXml<List<Guid>>(v.Value);
                    dictionary.Add(listId, targetIds);
                }
            }
            return dictionary;
        }

        #endregion Properties

        #region Methods (25)

        public void Load()
        {
            // When disabled, the targets are not cleared and TargetsLoaded is not raised.
            if (!Enabled)
                return;

            try
            {
                _targets.Clear();

                Store.Targets localTargets = null;
                // A failed read is logged and reported through LoadFailed, and loading goes on
                // with document targets only.
                try
                {
                    localTargets = StoreHelper.ReadFrom<Store.Targets>(Core.Store.StoreLocation.LocalData, null);
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Failed to read targets", ex, true);
                    if (LoadFailed != null)
                        LoadFailed(this, EventArgs.Empty);
                }
                if (localTargets != null)
                {
                    foreach (var target in localTargets)
                    {
                        _targets.Add(target);
                    }
                }

                foreach (Variable v in _variables)
                {
                    if (v.Name.Contains(TargetPrefix))
                    {
                        var documentTarget = Store.Target.FromXml(v.Value);
                        // A local target with the same name, compared case-insensitively, takes
                        // the document target's Id, so ids stored in the document lists resolve to
                        // it.
                        var matchingLocalTarget = _targets
                            .Where(t => string.Compare(t.Name, documentTarget.Name, true) == 0 && t.Location == TargetLocation.Local)
                            .FirstOrDefault();

                        if (matchingLocalTarget != null)
                        {
                            matchingLocalTarget.Id = documentTarget.Id;
                        }
                        else
                        {
                            // Otherwise the document target is added only if no target of any
                            // location has that name, and it is marked Document so Save does not
                            // write it to the local file.
                            var exists = _targets
                                .Where(t => string.Compare(t.Name, documentTarget.Name, true) == 0)
                                .Any();

                            if (!exists)
                            {
                                documentTarget.Location = TargetLocation.Document;
                                _targets.Add(documentTarget);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                LogHelper.Error("TargetManager.Load error", e, true);
            }
            finally
            {
                // Raised in finally, so listeners learn that loading ended even after an error.
                if (TargetsLoaded != null)
                    TargetsLoaded(this, EventArgs.Empty);
            }
        }

        private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only removals change list membership; every action is then forwarded through
            // RaiseTargetsChanged.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removing target X drops X's id from every list and deletes any list left empty;
                // this path raises no TargetsListChanged events.
                List<Guid> removedTargets = e.OldItems.OfType<Target>().Select(t => t.Id).ToList();
                RemoveTargetsFromLists(removedTargets);
            }

            RaiseTargetsChanged(e);
        }

        private void RemoveTargetsFromLists(List<Guid> list)
        {
            foreach (var id in list)
            {
                // The matches are copied with ToList first, so lists can be removed from the
                // dictionary inside the inner loop.
                var matches = TargetsListsDictionary.Where(i => i.Value.Contains(id)).ToList();
                foreach (var item in matches)
                {
                    item.Value.Remove(id);
                    if (item.Value.Count == 0)
                        this.TargetsListsDictionary.Remove(item.Key);

                }
            }
        }

        private void RaiseTargetsChanged(NotifyCollectionChangedEventArgs args)
        {
            if(_raiseEvents)

                if (TargetsChanged != null)
                    TargetsChanged(this, args);
        }

        private void RaiseTargetsListChanged(List<TargetsListChangedEventArgs> args)
        {
            // While batching, the args are queued instead of raised.
            if (!BatchTargetsListChangedEvent)
            {
                if (TargetsListChanged != null)
                    TargetsListChanged(this, args);
            }
            else
            {
                _tlcEventsList.AddRange(args);
            }
        }

        public bool BatchTargetsListChangedEvent
        {
            get { return _batchTargetsListChangedEvent; }
            set
            {
                // Turning batching on discards any queued events. Turning it off raises all queued
                // events in one call and then clears the queue; if nothing was queued, handlers
                // still get an empty list.
                if (value == true)
                {
                    _batchTargetsListChangedEvent = value;
                    _tlcEventsList.Clear();
                }
                else
                {
                    _batchTargetsListChangedEvent = value;

                    RaiseTargetsListChanged(_tlcEventsList);

                    _tlcEventsList.Clear();
                }
            }
        }

        private string GetTargetListIdVarName(string listId)
        {
            return TargetsListPrefix + listId;
        }

        public void AddTargetToList(string listId, Guid targetId)
        {
            List<Guid> targetIds;

            // A list is created on first use and reported as ListAdded before the Added event for
            // the target.
            bool exists = this.TargetsListsDictionary
                .ContainsKey(listId);

            if (!exists)
            {
                targetIds = new List<Guid>();
                this.TargetsListsDictionary
                    .Add(listId, targetIds);

                // Raise list added event
                var args = new TargetsListChangedEventArgs()
                {
                    ListId = listId,
                    TargetId = targetId,
                    Action = TargetListAction.ListAdded
                };
                RaiseTargetsListChanged(new List<TargetsListChangedEventArgs>() { args });
            }
            else
            {
                var value = this.TargetsListsDictionary
                    .Where(d => d.Key == listId).Select(d => d.Value)
                    .FirstOrDefault();

                targetIds = value;
            }

            // Adding an id that is already in the list changes nothing and raises no event.
            bool targetIdExists = targetIds.Contains(targetId);
            if (!targetIdExists)
            {
                targetIds.Add(targetId);

                // Raise target added event
                var targetArgs = new TargetsListChangedEventArgs()
                {
                    ListId = listId,
                    TargetId = targetId,
                    Action = TargetListAction.Added
                };
                RaiseTargetsListChanged(new List<TargetsListChangedEventArgs>() { targetArgs });
            }
        }

        public void RemoveTargetFromList(string listId, Guid targetId)
        {
            List<Guid> value;
            bool exists = this.TargetsListsDictionary.TryGetValue(listId, out value);

            // Nothing happens if either the list or the id is absent.
            if (exists)
            {
                bool removed = value.Remove(targetId);
                if (removed)
                {
                    // Raise target removed event
                    var args = new TargetsListChangedEventArgs()
                    {
                        ListId = listId,
                        TargetId = targetId,
                        Action = TargetListAction.Removed
                    };
                    RaiseTargetsListChanged(new List<TargetsListChangedEventArgs>() { args });

                    // Emptying a list removes it through RemoveListFromDictionary, which raises
                    // only ListRemoved because no ids remain.
                    if (value.Count == 0)
                    {
                        RemoveListFromDictionary(listId);
                    }
                }
            }
        }

        /// <summary>
        /// A missing list gives a new empty list that is not stored, so adding to it creates no
        /// list. An existing list is returned by reference, so changing it raises no events.
        /// </summary>
        public List<Guid> GetTargetsFromList(string listId)
        {
            List<Guid> value;
            bool exists = this.TargetsListsDictionary.TryGetValue(listId, out value);

            if(!exists)
                return new List<Guid>();

            return value;
        }

        /// <summary>
        /// A list id with no matching target is left out of the result.
        /// </summary>
        public Store.Targets GetUsedTargets()
        {
            // Ids from all lists are deduplicated, each is resolved to the first target with that
            // id, unresolved ids are dropped, and the result is sorted by name.
            var targets = new Store.Targets(this.TargetsListsDictionary.Values
                .SelectMany(l => l)
                .Distinct()
                .Select(g => this.Targets.Where(t => t.Id == g).FirstOrDefault())
                .Where(t => t != null)
                .OrderBy(t => t.Name));

            return targets;
        }

        private void RemoveListVar(string listId)
        {
            var varName = GetTargetListIdVarName(listId);
            var v = _variables.FindVariable(varName);

            if (v != null)
                v.Delete();
        }

        private void ClearVars()
        {            
            // Matching variables are collected first and deleted afterwards, so the Variables
            // collection is not changed while it is being enumerated.
            var list = new List<Variable>();
            foreach (Variable v in _variables)
            {
                if (v.Name.StartsWith(TargetsListPrefix) || v.Name.StartsWith(TargetPrefix))
                    list.Add(v);
            }
            foreach (Variable v in list)
                v.Delete();
        }

        /// <summary>
        /// Each id in the list is reported as Removed, then ListRemoved is raised; ListRemoved is
        /// raised even when the list id was not in the dictionary.
        /// </summary>
        public void RemoveListFromDictionary(string listId)
        {
            List<Guid> value;
            bool exists = this.TargetsListsDictionary.TryGetValue(listId, out value);
            if (exists)
            {
                this.TargetsListsDictionary.Remove(listId);
                foreach (var item in value)
                {
                    var args = new TargetsListChangedEventArgs()
                    {
                        Action = TargetListAction.Removed,
                        ListId = listId,
                        TargetId = item
                    };
                    RaiseTargetsListChanged(new List<TargetsListChangedEventArgs>() { args });
                }
            }

            var listArgs = new TargetsListChangedEventArgs()
            {
                Action = TargetListAction.ListRemoved,
                ListId = listId
            };
            RaiseTargetsListChanged(new List<TargetsListChangedEventArgs>() { listArgs });
        }

        public void Save()
        {
            if (!Enabled)
                return;

            // Errors anywhere in Save are logged and not rethrown.
            try
            {
                // Only Local targets go to the local-data file; Document targets live only in the
                // document variables.
                var targetsToStore = new Store.Targets(this.Targets.Where(t => t.Location == TargetLocation.Local));
                var path = StoreRegistry.GetPath<Store.Targets>(null, Core.Store.StoreLocation.LocalData);
                targetsToStore.SaveXmlToFile(path, TargetSerializationDestination.Local);
                

                var varsToSet = new List<KeyValuePair<string, string>>();
                // Only targets referenced by some list are written to the document, each under
                // FSPROTarget_ plus its Id.
                var targetsUsedInLists = GetUsedTargets();
                foreach (var target in targetsUsedInLists)
                {
                    var varName = this.GetTargetVarName(target.Id);
                    string value = target.GetXml(TargetSerializationDestination.Document);
                    varsToSet.Add(new KeyValuePair<string, string>(varName, value));
                }

                // Each list is written under FSPROTargetsList_ plus its key, in the XML form read
                // back by LoadTargetsListDictionary.
                foreach (var kvp in TargetsListsDictionary)
                {
                    var varName = GetTargetListIdVarName(kvp.Key);
                    string value = TorlaRio.Core.Store.StoreHelper.ToXml(kvp.Value);
                    varsToSet.Add(new KeyValuePair<string, string>(varName, value));
                }

                // Document variables are cleared before writing so deleted lists and unused targets
                // do not remain in the document.
                ClearVars();

                foreach (var item in varsToSet)
                    _variables.SetVariableValue(item.Key, item.Value);
            }
            catch (Exception ex)
            {
                LogHelper.Error("TargetManager.Save error", ex, true);
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Describes one list change. TargetId is null for ListRemoved, and a ListAdded event carries
    /// the target whose addition created the list.
    /// </summary>
    public class TargetsListChangedEventArgs : EventArgs
    {
        #region Properties (3)

        public TargetListAction Action { get; set; }
        public string ListId { get; set; }
        public Guid? TargetId { get; set; }

        #endregion Properties
    }
}
