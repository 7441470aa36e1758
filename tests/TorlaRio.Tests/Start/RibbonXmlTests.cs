using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorlaRio.FSPro.Word;
using Xunit;

namespace TorlaRio.Tests.Start
{
    public class RibbonXmlTests
    {
        /// <summary>
        /// Office finds each callback that the ribbon XML names by its name on the ribbon object
        /// and calls it with the arguments of its kind; a name the ribbon lacks leaves its control
        /// dead. The XML is the resource that GetCustomUI hands to Office.
        /// </summary>
        [Fact]
        public void EveryCallbackTheRibbonXmlNamesIsAMethodOfTheRibbon()
        {
            XDocument xml;
            using (var stream = typeof(Fspro2020Ribbon).Assembly.GetManifestResourceStream("TorlaRio.FSPro.Word.Ribbon2020.xml"))
                xml = XDocument.Load(new StreamReader(stream));
            var callbacks = xml.Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get") || a.Name.LocalName == "loadImage")
                .Select(a => a.Value).Distinct();
            var methods = typeof(Fspro2020Ribbon).GetMethods().Select(m => m.Name);

            Assert.Empty(callbacks.Except(methods));
            Assert.Contains(xml.Descendants(), e => (string)e.Attribute("id") == "BtnMap__btn" && (string)e.Attribute("onAction") == "BtnMap_Click");
        }
    }
}
