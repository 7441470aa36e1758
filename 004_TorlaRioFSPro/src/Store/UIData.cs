/*
 * Most nested types are read-only interfaces implemented by input windows; OverviewMapInfo and
 * PublisherSettings are concrete classes. Two static properties, CanInsertTable and HeadingsInUse,
 * hold state shared by every caller. PublisherSettings is XML-serialized, but only its name,
 * folders and the public CloudPublishSettings field persist. The stylesheets, output options,
 * selected targets and resource list are XmlIgnore and must be filled in at run time.
 * ResourceFolder and ResourcePath derive a folder for fixed Bootstrap, jQuery and script file
 * names from Name and Folder.
 */
using TorlaRio.Core.Helpers;
using TorlaRio.Core.Store;
using TorlaRio.FSPro.Enums;
using TorlaRio.FSPro.Enums.UserInput;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TorlaRio.FSPro.Publish;

namespace TorlaRio.FSPro.Store
{
    /// <summary>
    /// This class and its sub classes are used to pass user inputs to different commands
    /// </summary>
    public class UIData
    {
        // Used to be able to see if ok or ctrl+ins pressed
        public static bool CanInsertTable { get; set; }

        /// <summary>
        /// Static and shared, so every reader sees the last value assigned; it starts out null.
        /// </summary>
        public static List<TorlaRio.FSPro.Enums.Headings> HeadingsInUse { get; set; }

        public interface Wizard
        {
            WizardDoc SelectedItem { get; }
        }

        public interface Picture
        {
            string FileName { get; }
            bool InsertInNewBlock { get; }
            bool InsertAsOversized { get; }
        }

        /// <summary>
        /// Settings from the different user inputs...
        /// </summary>
        public interface TitleNumbering
        {
            List<Headings> Headings { get; }

            FontSet.NumberType NumberType { get; }

            bool AutoNumberFirstMap { get; }

            int StartAtNumbering { get; }
        }

        public interface UpdateFeatures
        {
            List<UpdateFeature> Features { get; }
        }

        public interface DeleteFeatures
        {
            /// <summary>
            /// Both values are nullable, so a command reading them must handle null.
            /// </summary>
            DeletionElement? Element { get; }

            DeletionContinues? Continues { get; }
        }

        public interface NewOverviewMap
        {
            [Obsolete("Use Headings for this")]
            Enums.UserInput.TitleLevel TitleLevel{ get; set; }

            string TitleOfMap { get; }
            string TitleOfBlock { get; }
            bool InsertMap { get; }
            bool InsertBlock { get; }
            bool AddTSPTable { get; }
            /// <summary>
            /// Unlike the other members, this one has a setter, so callers can change it through
            /// the interface.
            /// </summary>
            bool CreateOverviewMapTitle { get; set; }
        }

        public class OverviewMapInfo : NewOverviewMap
        {
            /// <summary>
            /// Every other member starts at its type's default, which is false or null.
            /// </summary>
            public OverviewMapInfo()
            {
                // default to TRUE
                CreateOverviewMapTitle = true;
            }

            public Enums.UserInput.TitleLevel TitleLevel { get; set; }

            public string TitleOfMap { get; set; }

            public string TitleOfBlock { get; set; }

            public bool InsertMap { get; set; }

            public bool InsertBlock { get; set; }

            public bool AddTSPTable { get; set; }
            
            public bool CreateOverviewMapTitle { get; set; }
        }

        public interface Style
        {
            bool ListHasChanged { get; }

            bool DefaultHasChanged { get; }
        }

        public interface Settings
        {
            string FileName { get; }
            List<SettingName> Names { get; }
            bool ImportNotExport { get; }
        }

        public interface UpdateTSPOptions
        {
            TitleType TitleType { get; }
            bool NotAgain { get; }
        }

        public interface InsertTOC
        {
            /// <summary>
            /// The page number is nullable, so readers must handle null.
            /// </summary>
            int? PageNumber { get; }
            bool AddPublicationTitle { get; }
            bool IncludeBlockLabels { get; }
            DocLocation Location { get; }
        }

        public interface IWindowWithInputParam
        {
            // Used when there is a need to maintain the parameter when going back/forth from the window
            object Parameter { get; set; }
        }

        public interface Table
        {
            FSProTable SelectedItem { get; }
        }

        public interface Publisher
        {
            PublisherSettings Item { get; }
        }

        [Serializable]
        public class PublisherSettings
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Folder { get; set; }

            [XmlAttribute]
            public string HtmlFolder { get; set; }  // Holds the relative html folder structure

            [XmlAttribute]
            public string XmlFolder { get; set; }   // Holds the absolute xml path

            // This is used to be able to publish direct, but not save it in the PublisherSettings.xml
            [XmlIgnore]
            public bool SaveAsXml { get; set; }

            [XmlIgnore]
            public Stylesheet Screen { get; set; }
            [XmlIgnore]
            public Stylesheet Xsl { get; set; }
            [XmlIgnore]
            public OutputOptions Output { get; set; }
            /// <summary>
            /// Starts as an empty list, so it is not null after construction. Because it is
            /// XmlIgnore, a deserialized instance also gets a fresh empty list.
            /// </summary>
            [XmlIgnore]
            public List<Guid> SelectedTargets { get; set; } = new List<Guid>();

            /// <summary>
            /// A public field without XmlIgnore, so XmlSerializer writes it into the saved
            /// settings, unlike the ignored properties around it.
            /// </summary>
            public CloudPublishSettings CloudPublishSettings;

            /// <summary>
            /// Not initialized, so it stays null until assigned.
            /// </summary>
            [XmlIgnore]
            public List<string> ResourceList { get; set; }

            /// <summary>
            /// This and the next three properties return fixed file names, the same for every
            /// instance.
            /// </summary>
            [XmlIgnore]
            public string BootstrapCss
            {
                get
                {
                    return "bootstrap.min.css";
                }
            }
            [XmlIgnore]
            public string BootstrapJs
            {
                get
                {
                    return "bootstrap.min.js";
                }
            }
            [XmlIgnore]
            public string JqueryJs
            {
                get
                {
                    return "jquery-2.1.1.min.js";
                }
            }
            [XmlIgnore]
            public string ScriptsJs
            {
                get
                {
                    return "scripts.js";
                }
            }

            [XmlIgnore]
            public string ResourceFolder
            {
                get
                {
                    // Example: Name "Manual" gives "Manual_files"; a null Name gives "_files".
                    return Name + "_files";
                }
            }

            [XmlIgnore]
            public string ResourcePath
            {
                get
                {
                    // Example: Folder "out" with Name "Manual" gives "out\Manual_files" on
                    // Windows. A null Folder makes Path.Combine throw ArgumentNullException.
                    return Path.Combine(Folder, ResourceFolder);
                }
            }

            public class OutputOptions
            {
                public bool AsSeperateMap { get; set; }

                public bool Zip { get; set; }

                public bool EmbedImages { get; set; }
            }
        }
    }
}
