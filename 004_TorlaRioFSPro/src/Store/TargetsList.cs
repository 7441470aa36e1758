using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using TorlaRio.Core.Store;
using Color = System.Windows.Media.Color;

namespace TorlaRio.FSPro.Store
{
	public enum TargetLocation { Local, Document }
	/// <summary>
	/// Publish is a serialization destination but not a place a target is stored.
	/// </summary>
	public enum TargetSerializationDestination { Local, Document, Publish }

	/// <summary>
	/// A target (an audience or an output) that outline elements can be tagged with.
	/// </summary>
	public class Target
	{
		[XmlAttribute]
		public Guid Id { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		/// <summary>
		/// Kept as "#AARRGGBB" text, so that a target can be read and written without loading WPF.
		/// </summary>
		[XmlAttribute(AttributeName = "Color")]
		public string ColorRGB { get; set; }

		[XmlIgnore]
		public Color Color
		{
			get
			{
				var argb = string.IsNullOrEmpty(ColorRGB) ? 0 : Convert.ToUInt32(ColorRGB.TrimStart('#'), 16);
				return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
			}
			set { ColorRGB = value.ToString(); }
		}

		/// <summary>
		/// Where the target was read from; it is set when loading and not written.
		/// </summary>
		[XmlIgnore]
		public TargetLocation Location { get; set; }

		public static Target FromXml(string xml)
		{
			return StoreHelper.FromXml<Target>(xml);
		}

		/// <summary>
		/// Every destination gets the same fields.
		/// </summary>
		public string GetXml(TargetSerializationDestination destination)
		{
			return StoreHelper.ToXml(this);
		}
	}

	public class Targets : ObservableCollection<Target>
	{
		public Targets()
		{
		}

		public Targets(IEnumerable<Target> targets) : base(targets)
		{
		}

		public void SaveXmlToFile(string path, TargetSerializationDestination destination)
		{
			StoreHelper.SaveTo(this, path);
		}
	}
}
