/*
 * Static registration point for the FSPro storage types. RegisterFSProInfo registers extra types
 * with StoreHelper for the nested document classes, gives store aliases to the table, wizard and
 * recent-symbol lists, and assigns storage locations to font sets and publisher settings. The
 * getter and saver for document settings are delegates held here. They are set through
 * SetDocSettingsCallbacks, so other code reaches the current settings without referring to their
 * owner, and both are null until that call.
 */
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Publish;
using System;
using System.Collections.Generic;

namespace TorlaRio.FSPro.Store
{
    public static class StoreInfo
    {
        public static Func<FSProDocumentSettings> GetDocSettings { get; private set; }

        public static Action<FSProDocumentSettings> SaveDocSettings { get; private set; }

        public static void RegisterFSProInfo()
        {
            // extra types for the documents
            StoreHelper.RegisterExtraTypes<FSProDocument, FSProDocument.Item>();
            // Map gets the table, media item, list and list item types as its extra types, in the
            // same way that Item is registered for FSProDocument above.
            StoreHelper.RegisterExtraTypes<FSProDocument.Map>(
                typeof(FSProDocument.Table),
                typeof(FSProDocument.MediaItem),
                typeof(FSProDocument.List),
                typeof(FSProDocument.ListItem)
            );

            //store aliases
            StoreRegistry.RegisterAlias<List<FSProTable>>("Tables");
            StoreRegistry.RegisterAlias<List<WizardDoc>>("WizardDocs");
            // recently used symbols
            StoreRegistry.RegisterAlias<List<FontSet.Symbol>>("RecentlyUsedSymbolsInfo");

            //store locations
            StoreRegistry.RegisterLocation<FontSet>(Core.Store.StoreLocation.ProgFilesData);
            
            // Publisher settings go to roaming user data, while font sets are placed under program
            // files data.
            StoreRegistry.RegisterLocation<UIData.PublisherSettings>(Core.Store.StoreLocation.RoamingData);
        }

        public static void SetDocSettingsCallbacks(Func<FSProDocumentSettings> getter, Action<FSProDocumentSettings> setter)
        {
            GetDocSettings = getter;
            SaveDocSettings = setter;
        }
    }
}
