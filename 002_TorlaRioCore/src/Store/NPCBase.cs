/*
 * Raises PropertyChanged only through the explicitly implemented INPCExternal.OnPropertyChanged,
 * so notifying code must reach it through that interface.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace TorlaRio.Core.Store
{	
	/// <summary>
	/// Classe base per le classi che usano NotifyPropertyChanged
	/// </summary>
	[Serializable]
	public class NPCBase : INotifyPropertyChanged, INPCExternal
    {
		/// <summary>
		/// Keeps subscribers out of binary serialization.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		void INPCExternal.OnPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null and nothing is raised.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
