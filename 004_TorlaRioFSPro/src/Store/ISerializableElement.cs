/*
 * Elements that can preprocess their content and write themselves to an XmlWriter.
 */
using System.Collections.Generic;
using System.Xml;
using TorlaRio.FSPro.Enums;

namespace TorlaRio.FSPro.Store
{
	public interface ISerializableElement
	{
		void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo);
		void PreProcessElements();
	}
}
