/*
 * Change notification contract that exposes a public method taking a property name.
 */
using System.ComponentModel;

namespace TorlaRio.Core.Store
{
	public interface INPCExternal : INotifyPropertyChanged
	{
		void OnPropertyChanged(string propertyName);
	}
}
