using System;
using System.Collections.Generic;
using TorlaRio.Core.Store;
using TorlaRio.Tests.Core;
using TorlaRio.Update;
using TorlaRio.Update.Store;
using UpdateServer;
using Xunit;

namespace TorlaRio.Tests.Update
{
    [Collection("Core")]
    public class UpdaterTests : IUpdaterUI
    {
        readonly List<string> _messages = new List<string>();

        public UpdaterTests(CoreInstall install)
        {
        }

        void IUpdaterUI.SetMessage(string msg) => _messages.Add(msg);

        [Fact]
        public void TellsTheUIOnlyWhenTheSourceOffersANewerVersion()
        {
            using (var source = new UpdateSource())
            {
                StoreHelper.Save(new UpdateVersion { Version = 3, Date = new DateTime(2022, 5, 1) });
                StoreHelper.Save(new UpdateSettings { UpdateUrl = source.BaseUrl });
                Updater.Initialize(this);
                try
                {
                    Assert.Equal(SharedAssemblyInfo.FSProVersion + " (3)", Updater.GetVersion());

                    source.OfferedVersionXml = StoreHelper.ToXml(new UpdateVersion { Version = 3, Date = new DateTime(2022, 5, 1) });
                    Updater.CheckForUpdates();
                    Assert.Empty(_messages);

                    source.OfferedVersionXml = StoreHelper.ToXml(new UpdateVersion { Version = 4, Date = new DateTime(2023, 1, 2) });
                    Updater.CheckForUpdates();
                    Assert.Equal(new[] { string.Format("Update 4 of {0:d} available", new DateTime(2023, 1, 2)) }, _messages);

                    // Switched off, or with no source to answer, the check stays silent.
                    StoreHelper.Save(new UpdateSettings { Enabled = false, UpdateUrl = source.BaseUrl });
                    Assert.False(Updater.UpdatesEnabled);
                    Updater.CheckForUpdates();
                    source.OfferedVersionXml = null;
                    StoreHelper.Save(new UpdateSettings { UpdateUrl = source.BaseUrl });
                    Updater.CheckForUpdates();
                    Assert.Single(_messages);
                }
                finally
                {
                    StoreHelper.Delete<UpdateSettings>();
                    StoreHelper.Delete<UpdateVersion>();
                }
            }
        }
    }
}
