using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Licenses.LicProtector;
using TorlaRio.FSPro.Word.Domain;
using Xunit;

namespace TorlaRio.Word.Tests
{
    [Collection("Word")]
    public class StartTests
    {
        private readonly AddInFixture _addIn;

        public StartTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>
        /// Word loads the add-in with a document open: Startup takes the document in and the
        /// ribbon's onLoad sets up the add-in, its labels translated. A pressed control reaches its
        /// handler, which asks for the licence before it attaches the document; the licence is
        /// refused, so the document stays as it was.
        /// </summary>
        [Fact]
        public void TheAddInStartsAndAPressedControlStopsAtTheRefusedLicence()
        {
            var map = new AddInFixture.Control("BtnMap__btn");
            Assert.Same(_addIn.Document, DocManager.Active.Doc);
            Assert.Equal("Map", _addIn.Ribbon.GetTranslatedLabel(map));
            Assert.True(_addIn.Ribbon.GetEnable(map));

            _addIn.Ribbon.BtnMap_Click(map);

            Assert.False(LicenseHelper.IsValid);
            Assert.False(DocManager.Active.IsAttached);
            Assert.Equal("\r", _addIn.Document.Content.Text);
        }

        /// <summary>
        /// The licence button removes the stored cloud session and checks again, which stays
        /// refused; Activate then revalidates, as the provider decides demo mode, and ends refused.
        /// </summary>
        [Fact]
        public void TheLicenceButtonRemovesTheSessionAndActivateStaysRefused()
        {
            StoreHelper.Save(new CloudSession { UserName = "bob@example.com", Password = "pw" }, "CloudSession");

            _addIn.Ribbon.BtnLicense_Click(new AddInFixture.Control("BtnLicense"));

            Assert.Null(StoreHelper.Read<CloudSession>("CloudSession"));
            Assert.False(LicenseHelper.IsValid);
            _addIn.Ribbon.BtnActivate_Click(new AddInFixture.Control("BtnActivate"));
            Assert.False(LicenseHelper.IsValid);
        }
    }
}
