/*
 * Contract for the owner of the target collection and of named lists of target ids. It raises
 * events for changes, loading, load failure and the Enabled flag, and Save and Load persist it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using TorlaRio.Core;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Store;

namespace TorlaRio.FSPro.Domain
{
	/// <summary>
	/// Kinds of change to target lists: a single target or a whole list, added or removed.
	/// </summary>
	public enum TargetListAction
	{
		Added, Removed, ListAdded, ListRemoved
	}

	public interface ITargetManager
	{
		event EventHandler<NotifyCollectionChangedEventArgs> TargetsChanged;
		event EventHandler<List<TargetsListChangedEventArgs>> TargetsListChanged;
		event EventHandler TargetsLoaded;
		event EventHandler EnabledChanged;
		event EventHandler LoadFailed;
		Targets Targets { get; }
		TargetsListsDictionary TargetsListsDictionary { get; }

		void AddTargetToList(string listId, System.Guid targetId);
		void RemoveTargetFromList(string listId, System.Guid targetId);
		List<Guid> GetTargetsFromList(string listId);
		Targets GetUsedTargets();

		void Save();
		void Load();

		bool BatchTargetsListChangedEvent { get; set; }
		bool Enabled { get; set; }
	}
}
