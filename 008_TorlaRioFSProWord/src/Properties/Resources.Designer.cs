namespace TorlaRio.FSPro.Word.Properties {
    using System.Collections.Generic;
    using System.Drawing;
    using TorlaRio.Core.UI;
    using TorlaRio.FSPro.Enums;
    using TorlaRio.FSPro.Exceptions;
    using TorlaRio.FSPro.Properties;
    using TorlaRio.FSPro.Store;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        public static readonly List<InfoType> InfoTypes = new List<InfoType>() {
            InfoType.Principle,
            InfoType.Process,
            InfoType.Procedure,
            InfoType.Concept,
            InfoType.Structure,
            InfoType.Fact,
        };

        public static readonly Image[] InfoTypeImages = new Bitmap[] {
            it_principle,
            it_process,
            it_procedure,
            it_concept,
            it_structure,
            it_fact,
        };

        public static Image Checkbox { get; private set; }

        public static void RegisterIcons() {
            IconConverter.AddIconByKey(FSProDocument.Block.UndefinedIconKey, it_undefined_block);

            //common
            IconConverter.AddIcon(Headings.BlockLabel, it_undefined_block);
            IconConverter.AddIcon(Headings.MapTitle, it_undefined);


            //Topic nodes
            IconConverter.AddIcon(InfoType.Undefined, it_undefined);
            IconConverter.AddIcon(InfoType.Concept, it_concept);
            IconConverter.AddIcon(InfoType.Fact, it_fact);
            IconConverter.AddIcon(InfoType.Principle, it_principle);
            IconConverter.AddIcon(InfoType.Procedure, it_procedure);
            IconConverter.AddIcon(InfoType.Process, it_process);
            IconConverter.AddIcon(InfoType.Structure, it_structure);

            //TOCNodes (Headings)
            IconConverter.AddIcon(Headings.Topic, fspro_overview_map);
            IconConverter.AddIcon(Headings.PublicationTitle, fspro_overview_map);
            IconConverter.AddIcon(Headings.PartTitle, fspro_overview_map);
            IconConverter.AddIcon(Headings.ChapterTitle, fspro_overview_map);
            IconConverter.AddIcon(Headings.SectionTitle, fspro_overview_map);

            //Error Icons
            IconConverter.AddIcon<FSProDocument.Item>(invalid_element);
            IconConverter.AddIcon<FSProDocument.UnknownItem>(invalid_element);

            SetTheme(true);
        }
        
        public static void RegisterIcons2020(string baseDir) {
            IconConverter.AddIconByKey(FSProDocument.Block.UndefinedIconKey, new Bitmap(System.IO.Path.Combine(baseDir, "infotype-undefined.png")));
            IconConverter.AddIconByKey(FSProDocument.Table.UndefinedIconKey, new Bitmap(System.IO.Path.Combine(baseDir, "new-table.png")));

            //Topic nodes
            AddIcon(InfoType.Undefined, baseDir, "infotype-undefined.png");
            AddIcon(InfoType.Concept, baseDir, "infotype-concept.png");
            AddIcon(InfoType.Fact, baseDir, "infotype-fact.png");
            AddIcon(InfoType.Principle, baseDir, "infotype-principle.png");
            AddIcon(InfoType.Procedure, baseDir, "infotype-procedure.png");
            AddIcon(InfoType.Process, baseDir, "infotype-process.png");
            AddIcon(InfoType.Structure, baseDir, "infotype-structure.png");
            AddIcon(InfoType.CategoryA, baseDir, "infotype-CategoryA.png");
            AddIcon(InfoType.CategoryB, baseDir, "infotype-CategoryB.png");
            AddIcon(InfoType.CategoryC, baseDir, "infotype-CategoryC.png");
            AddIcon(InfoType.CategoryD, baseDir, "infotype-CategoryD.png");

            //TOCNodes (Headings)
            AddIcon(Headings.Topic, baseDir, "new-overviewmap.png");
            AddIcon(Headings.PublicationTitle, baseDir, "new-overviewmap.png");
            AddIcon(Headings.PartTitle, baseDir, "new-overviewmap.png");
            AddIcon(Headings.ChapterTitle, baseDir, "new-overviewmap.png");
            AddIcon(Headings.SectionTitle, baseDir, "new-overviewmap.png");

            //common            
            AddIcon(Headings.BlockLabel, baseDir, "menu-block.png");
            AddIcon(Headings.MapTitle, baseDir, "menu-map.png");
            IconConverter.AddIcon<FSProDocument.Item>(invalid_element);
            IconConverter.AddIcon<FSProDocument.UnknownItem>(invalid_element);

            SetTheme(true);
        }

        private static void AddIcon<T>(T val, string basePath, string relativePath) where T : struct =>
            IconConverter.AddIcon(val, new Bitmap(System.IO.Path.Combine(basePath, relativePath)));
        
        public static void SetTheme(bool isBlue) {
            Checkbox = isBlue ? checkbox_blue : checkbox_silver;
        }
        public static Image GetImage(string id) {
            object img = ResourceManager.GetObject(id);
            if (!(img is Image image)) {
                return null;
            }

            return image;
        }

        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TorlaRio.FSPro.Word.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_concept {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_concept", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_concept_large {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_concept_large", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_fact {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_fact", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_principle {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_principle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_procedure {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_procedure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_process {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_process", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_infotype_structure {
            get {
                object obj = ResourceManager.GetObject("_2020_infotype_structure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_new_block {
            get {
                object obj = ResourceManager.GetObject("_2020_new_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_new_map {
            get {
                object obj = ResourceManager.GetObject("_2020_new_map", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_new_map_large {
            get {
                object obj = ResourceManager.GetObject("_2020_new_map_large", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_new_overviewmap {
            get {
                object obj = ResourceManager.GetObject("_2020_new_overviewmap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap _2020_new_table {
            get {
                object obj = ResourceManager.GetObject("_2020_new_table", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap blockline {
            get {
                object obj = ResourceManager.GetObject("blockline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap checkbox_blue {
            get {
                object obj = ResourceManager.GetObject("checkbox_blue", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap checkbox_silver {
            get {
                object obj = ResourceManager.GetObject("checkbox_silver", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap continue_all_pages {
            get {
                object obj = ResourceManager.GetObject("continue_all_pages", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap continue_page {
            get {
                object obj = ResourceManager.GetObject("continue_page", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap continue_remove_all_pages {
            get {
                object obj = ResourceManager.GetObject("continue_remove_all_pages", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap continue_remove_page {
            get {
                object obj = ResourceManager.GetObject("continue_remove_page", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap continues {
            get {
                object obj = ResourceManager.GetObject("continues", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap custom_blocks {
            get {
                object obj = ResourceManager.GetObject("custom_blocks", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap custom_maps {
            get {
                object obj = ResourceManager.GetObject("custom_maps", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap delete_block {
            get {
                object obj = ResourceManager.GetObject("delete_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap delete_map {
            get {
                object obj = ResourceManager.GetObject("delete_map", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap FontsetBase {
            get {
                object obj = ResourceManager.GetObject("FontsetBase", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_help {
            get {
                object obj = ResourceManager.GetObject("fspro_help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_insert_note {
            get {
                object obj = ResourceManager.GetObject("fspro_insert_note", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_insert_picture {
            get {
                object obj = ResourceManager.GetObject("fspro_insert_picture", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_new_block {
            get {
                object obj = ResourceManager.GetObject("fspro_new_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_new_map {
            get {
                object obj = ResourceManager.GetObject("fspro_new_map", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_overview_map {
            get {
                object obj = ResourceManager.GetObject("fspro_overview_map", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_toc {
            get {
                object obj = ResourceManager.GetObject("fspro_toc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap fspro_update_topic_see_page {
            get {
                object obj = ResourceManager.GetObject("fspro_update_topic_see_page", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_about {
            get {
                object obj = ResourceManager.GetObject("hlp_about", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_activate {
            get {
                object obj = ResourceManager.GetObject("hlp_activate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_deactivate {
            get {
                object obj = ResourceManager.GetObject("hlp_deactivate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_license {
            get {
                object obj = ResourceManager.GetObject("hlp_license", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_transfer {
            get {
                object obj = ResourceManager.GetObject("hlp_transfer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_tutorial {
            get {
                object obj = ResourceManager.GetObject("hlp_tutorial", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_update {
            get {
                object obj = ResourceManager.GetObject("hlp_update", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap hlp_update_settings {
            get {
                object obj = ResourceManager.GetObject("hlp_update_settings", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap invalid_element {
            get {
                object obj = ResourceManager.GetObject("invalid_element", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_concept {
            get {
                object obj = ResourceManager.GetObject("it_concept", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_fact {
            get {
                object obj = ResourceManager.GetObject("it_fact", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_principle {
            get {
                object obj = ResourceManager.GetObject("it_principle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_procedure {
            get {
                object obj = ResourceManager.GetObject("it_procedure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_process {
            get {
                object obj = ResourceManager.GetObject("it_process", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_structure {
            get {
                object obj = ResourceManager.GetObject("it_structure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_undefined {
            get {
                object obj = ResourceManager.GetObject("it_undefined", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap it_undefined_block {
            get {
                object obj = ResourceManager.GetObject("it_undefined_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap languages {
            get {
                object obj = ResourceManager.GetObject("languages", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mgr_block {
            get {
                object obj = ResourceManager.GetObject("mgr_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mgr_map {
            get {
                object obj = ResourceManager.GetObject("mgr_map", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mgr_style {
            get {
                object obj = ResourceManager.GetObject("mgr_style", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mgr_table {
            get {
                object obj = ResourceManager.GetObject("mgr_table", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mgr_template {
            get {
                object obj = ResourceManager.GetObject("mgr_template", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mode_assisted {
            get {
                object obj = ResourceManager.GetObject("mode_assisted", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mode_attach {
            get {
                object obj = ResourceManager.GetObject("mode_attach", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mode_expert {
            get {
                object obj = ResourceManager.GetObject("mode_expert", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap mode_remove {
            get {
                object obj = ResourceManager.GetObject("mode_remove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap outline {
            get {
                object obj = ResourceManager.GetObject("outline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap pagebreak {
            get {
                object obj = ResourceManager.GetObject("pagebreak", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap reuse_block {
            get {
                object obj = ResourceManager.GetObject("reuse_block", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap reuse_map {
            get {
                object obj = ResourceManager.GetObject("reuse_map", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap reuse_table {
            get {
                object obj = ResourceManager.GetObject("reuse_table", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap sharepoint_acc_settings {
            get {
                object obj = ResourceManager.GetObject("sharepoint_acc_settings", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap styles_demote {
            get {
                object obj = ResourceManager.GetObject("styles_demote", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap styles_promote {
            get {
                object obj = ResourceManager.GetObject("styles_promote", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap target_manager {
            get {
                object obj = ResourceManager.GetObject("target_manager", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_2columns {
            get {
                object obj = ResourceManager.GetObject("tbl_2columns", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_3columns {
            get {
                object obj = ResourceManager.GetObject("tbl_3columns", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_4columns {
            get {
                object obj = ResourceManager.GetObject("tbl_4columns", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_delete {
            get {
                object obj = ResourceManager.GetObject("tbl_delete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_delete_row {
            get {
                object obj = ResourceManager.GetObject("tbl_delete_row", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_if_then {
            get {
                object obj = ResourceManager.GetObject("tbl_if_then", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_insert_row {
            get {
                object obj = ResourceManager.GetObject("tbl_insert_row", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_number_rows {
            get {
                object obj = ResourceManager.GetObject("tbl_number_rows", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_oversized {
            get {
                object obj = ResourceManager.GetObject("tbl_oversized", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_part_description {
            get {
                object obj = ResourceManager.GetObject("tbl_part_description", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_part_function {
            get {
                object obj = ResourceManager.GetObject("tbl_part_function", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_stage_description {
            get {
                object obj = ResourceManager.GetObject("tbl_stage_description", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_step_action {
            get {
                object obj = ResourceManager.GetObject("tbl_step_action", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_topic_seepage {
            get {
                object obj = ResourceManager.GetObject("tbl_topic_seepage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbl_when_then {
            get {
                object obj = ResourceManager.GetObject("tbl_when_then", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbla_toc {
            get {
                object obj = ResourceManager.GetObject("tbla_toc", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbla_tsp {
            get {
                object obj = ResourceManager.GetObject("tbla_tsp", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbla_tsp_update {
            get {
                object obj = ResourceManager.GetObject("tbla_tsp_update", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap tbla_tsp_updateall {
            get {
                object obj = ResourceManager.GetObject("tbla_tsp_updateall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap title_numbering {
            get {
                object obj = ResourceManager.GetObject("title_numbering", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap webpage {
            get {
                object obj = ResourceManager.GetObject("webpage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap webpage_assign_info {
            get {
                object obj = ResourceManager.GetObject("webpage_assign_info", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
