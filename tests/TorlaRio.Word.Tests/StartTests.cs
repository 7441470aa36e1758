using System;
using Microsoft.Office.Core;
using TorlaRio.Core.License;
using TorlaRio.Core.Store;
using TorlaRio.Licenses.LicProtector;
using TorlaRio.FSPro.Word.Domain;
using TorlaRio.Update.Store;
using Xunit;
using static TorlaRio.Word.Tests.WordJobsSetup;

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
            var map = new RibbonControl("BtnMap__btn");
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

            _addIn.Ribbon.BtnLicense_Click(new RibbonControl("BtnLicense"));

            Assert.Null(StoreHelper.Read<CloudSession>("CloudSession"));
            Assert.False(LicenseHelper.IsValid);
            _addIn.Ribbon.BtnActivate_Click(new RibbonControl("BtnActivate"));
            Assert.False(LicenseHelper.IsValid);
        }

        /// <summary>
        /// The ribbon's onLoad checks for updates (InitUpdates); the updater hands its message
        /// to the handler's SetMessage, and the update button's label shows it.
        /// </summary>
        [Fact]
        public void TheUpdateButtonTellsOfANewerUpdateOnly()
        {
            var button = new RibbonControl("BtnUpdateNow");
            var installed = StoreHelper.ReadOrDefault<UpdateVersion>();
            _addIn.Updates.OfferedVersionXml = StoreHelper.ToXml(installed);

            Call(Handler, "InitUpdates");
            Assert.Equal(string.Format("Update Now (Current Version: {0} ({1}))", SharedAssemblyInfo.FSProVersion, installed.Version), _addIn.Ribbon.GetUpdateNowLabel(button));

            var newer = new UpdateVersion { Version = installed.Version + 1, Date = new DateTime(2023, 1, 2) };
            _addIn.Updates.OfferedVersionXml = StoreHelper.ToXml(newer);
            Call(Handler, "InitUpdates");
            Assert.Equal(string.Format("Update Now (Update {0} of {1:d} available)", newer.Version, newer.Date), _addIn.Ribbon.GetUpdateNowLabel(button));
        }
    }
}
