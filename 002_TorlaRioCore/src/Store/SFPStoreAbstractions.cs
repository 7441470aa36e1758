/*
 * ItemBase keeps Location, IsImported and NameSuffix in explicit IItemBase properties marked
 * XmlIgnore, so only code holding the interface can set them, and the public getters read them
 * back through the interface. NPCExtensions.Set assigns a property chosen by a lambda through
 * reflection and then raises its change notification.
 */
using System;
using System.Xml.Serialization;

namespace TorlaRio.Core.Store
{
	[Serializable]
	public class ItemBase : NPCBase, IItemBase
	{
		public string Location { get { return (this as IItemBase).Location; } }

		public bool IsImported { get { return (this as IItemBase).IsImported; } }

        public string NameSuffix { get { return (this as IItemBase).NameSuffix; } }

        [XmlIgnore]
        string IItemBase.Location { get; set; }

		[XmlIgnore]
		bool IItemBase.IsImported { get; set; }

        [XmlIgnore]
        string IItemBase.NameSuffix { get; set; }

        /// <summary>
        /// NameSuffix is left as it was.
        /// </summary>
        public void ClearLocation()
		{
			var me = this as IItemBase;
			me.Location = null;
			me.IsImported = false;
		}
	}

	[Serializable]
	public class NamedItemBase : ItemBase
	{
		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// A null suffix adds nothing, e.g. "Report" plus null gives "Report".
		/// </summary>
		[XmlIgnore]
		public string NameAndSuffix { get { return this.Name + this.NameSuffix; } }
	}

	public static class NPCExtensions
	{
		public static void Set<T, TProp>(this T what, System.Linq.Expressions.Expression<Func<T, TProp>> prop, TProp value)
			where T : INPCExternal
		{
			// The selector must be a plain property access such as x => x.Name; any other shape
			// fails these casts.
			var selectorMemberExpression = (System.Linq.Expressions.MemberExpression)prop.Body;
			var propertyInfo = (System.Reflection.PropertyInfo)selectorMemberExpression.Member;
			propertyInfo.SetValue(what, value, null);
			what.OnPropertyChanged(propertyInfo.Name);
		}

		public static void OnPropertyChanged(this INPCExternal what, string propertyName)
		{
			what.OnPropertyChanged(propertyName);
		}
	}
}
