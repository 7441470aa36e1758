/*
 * Builds the in-memory tree of an FSPro document and writes it out as publishing XML. The nesting
 * runs Publication, Part, Chapter, Section, Map, Block and Item, with ElementLevel values 0 to 6
 * and the document itself at -1. Each heading class derives from the level below it, so a
 * Publication also carries the Chapters, Sections, Maps and Blocks collections of its base
 * classes. XmlSerializer attributes control how the tree is stored, while the WriteToXml overrides
 * emit a separate overviewmap/map/block XML and skip any element whose ToPublish is false,
 * together with its subtree. The insertion and lookup helpers at the end use a seven-slot
 * ancestors array indexed by ElementLevel to find the existing node a target belongs under.
 */
using static TorlaRio.Core.Constants;
using TorlaRio.Core.Helpers;
using TorlaRio.FSPro.Domain;
using TorlaRio.FSPro.Enums;
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using Ionic.Zip;

namespace TorlaRio.FSPro.Store
{
  public class FSProDocument : DocParentElement
  {
    #region Supporting types
    /// <summary>
    /// Implemented by Section, Map and Block. Their ContinuedElements collection is created once
    /// per instance, is get-only and is marked XmlIgnore, so it is never stored.
    /// </summary>
    public interface IContinuableElement
    {
      ObservableCollection<ContinuedElement> ContinuedElements { get; }
    }

    public interface IItemHolder
    {
      ObservableCollection<Item> Items { get; set; }
    }

    /// <summary>
    /// The top heading level. Through Part, Chapter and Section it inherits every lower heading
    /// collection, and it adds Parts.
    /// </summary>
    public class Publication : Part
    {
      #region Overriden members

      protected override string MapType => "publication";

      [XmlIgnore]
      public override int ElementLevel => 0;

      /// <summary>
      /// XmlSerializer writes and reads Parts as Part elements.
      /// </summary>
      [XmlElement("Part")]
      public ObservableCollection<Part> Parts
      {
        get { return GetItems(x => x.Parts); }
        set { SetItems(x => x.Parts, value); }
      }

      public override string IconKey => IDHelper.KeyOf(Headings.PublicationTitle);


      /// <summary>
      /// The base call runs Part's, then Chapter's, then Section's writer with MapType resolved to
      /// "publication". So the output is the overviewmap, then this element's Sections, Chapters
      /// and finally Parts, each written recursively. Nothing is written when ToPublish is false.
      /// </summary>
      public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
      {
        if (!ToPublish) return;
        base.WriteToXml(xmlWriter, referencedMapInfo);
        if (Parts != null)
        {
          foreach (var item in Parts)
            item.WriteToXml(xmlWriter, referencedMapInfo);
        }
      }

      public override bool CanHaveTargets => true;
      #endregion
    }

    public class Part : Chapter
    {
      #region Overriden members
      /// <summary>
      /// Overrides Section's protected virtual MapType. Because the override is virtual, the shared
      /// Section writer emits "part" in the maptype attribute.
      /// </summary>
      [XmlIgnore]
      protected override string MapType => "part";

      [XmlIgnore]
      public override int ElementLevel => 1;

      [XmlElement("Chapter")]
      public ObservableCollection<Chapter> Chapters
      {
        get { return GetItems(x => x.Chapters); }
        set { SetItems(x => x.Chapters, value); }
      }

      public override string IconKey => IDHelper.KeyOf(Headings.PartTitle);


      /// <summary>
      /// Writes this element's own overviewmap and its Sections through Chapter's writer, and only
      /// then its Chapters. A Part therefore lists its direct sections before its chapters.
      /// </summary>
      public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
      {
        if (!ToPublish) return;
        base.WriteToXml(xmlWriter, referencedMapInfo);
        if (Chapters != null)
        {
          foreach (var item in Chapters)
            item.WriteToXml(xmlWriter, referencedMapInfo);
        }
      }

      public override bool CanHaveTargets => true;
      #endregion
    }

    public class Chapter : Section
    {
      #region Overriden members
      [XmlIgnore]
      protected override string MapType => "chapter";

      [XmlIgnore]
      public override int ElementLevel => 2;

      [XmlElement("Section")]
      public ObservableCollection<Section> Sections
      {
        get { return GetItems(x => x.Sections); }
        set { SetItems(x => x.Sections, value); }
      }

      public override string IconKey => IDHelper.KeyOf(Headings.ChapterTitle);


      /// <summary>
      /// Runs Section's writer for the overviewmap, title, blocks and maps, then appends each child
      /// Section's full output after it.
      /// </summary>
      public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
      {
        if (!ToPublish) return;
        base.WriteToXml(xmlWriter, referencedMapInfo);
        if (Sections != null)
        {
          foreach (var item in Sections)
            item.WriteToXml(xmlWriter, referencedMapInfo);
        }
      }

      public override bool CanHaveTargets => true;
      #endregion
    }

    /// <summary>
    /// A Section can hold both Maps and Blocks. Blocks appear in the published XML only when
    /// ConsiderAsMap is set.
    /// </summary>
    public class Section : DocMap, IContinuableElement
    {
      #region Implementation of IContinuableElement

      private ObservableCollection<ContinuedElement> _continuedElements = new ObservableCollection<ContinuedElement>();

      [XmlIgnore]
      public ObservableCollection<ContinuedElement> ContinuedElements
      {
        get { return _continuedElements; }
      }
      #endregion

      #region Overriden members
      [XmlIgnore]
      protected virtual string MapType => "section";

      [XmlIgnore]
      public override int ElementLevel => 3;

      [XmlElement("Map")]
      public ObservableCollection<Map> Maps
      {
        get { return GetItems(x => x.Maps); }
        set { SetItems(x => x.Maps, value); }
      }

      [XmlElement("Block")]
      public ObservableCollection<Block> Blocks
      {
        get { return GetItems(x => x.Blocks); }
        set { SetItems(x => x.Blocks, value); }
      }

      /// <summary>
      /// Controls only whether Blocks are written directly inside the overviewmap. It has no effect
      /// on Maps.
      /// </summary>
      public bool ConsiderAsMap { set; get; }

      public override string IconKey => IDHelper.KeyOf(Headings.SectionTitle);


      /// <summary>
      /// The overviewmap element is opened with guid, maptype and a title, and the title is left
      /// empty when Content is blank. The "empty" flag is not cleared by blocks. It closes the
      /// overviewmap right after the first Map is written, so only that Map nests inside it and any
      /// later Maps are written after its end tag. With no Maps at all, the overviewmap is closed
      /// at the end instead. Either way, exactly one end tag is written for it.
      /// </summary>
      public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
      {
        if (!ToPublish) return;

        xmlWriter.WriteStartElement("overviewmap");
        xmlWriter.WriteAttributeString("guid", this.Guid);
        xmlWriter.WriteAttributeString("maptype", MapType);
        xmlWriter.WriteStartElement("title");
        if (!string.IsNullOrWhiteSpace(Content))
          xmlWriter.WriteValue(Content);
        xmlWriter.WriteEndElement();

        bool empty = true;
        if (ConsiderAsMap && Blocks != null)
        {
          foreach (var item in Blocks)
            item.WriteToXml(xmlWriter, referencedMapInfo);
        }


        if (Maps != null)
        {
          foreach (var item in Maps)
          {
            item.WriteToXml(xmlWriter, referencedMapInfo);
            if (empty)
            {
              empty = false;
              xmlWriter.WriteEndElement();
            }
          }

        }

        if (empty)
          xmlWriter.WriteEndElement();
      }



      public override bool CanHaveTargets => true;
      #endregion
    }

    public class ContinuedElement : DocElement { }

    /// <summary>
    /// A leaf heading level (4) that holds only Blocks and carries an InfoType that also selects
    /// its icon.
    /// </summary>
    public class Map : DocMap, IInfoTypeEl, IContinuableElement
    {
      #region Implementation of IContinuableElement

      private ObservableCollection<ContinuedElement> _continuedElements = new ObservableCollection<ContinuedElement>();

      [XmlIgnore]
      public ObservableCollection<ContinuedElement> ContinuedElements
      {
        get { return _continuedElements; }
      }
      #endregion

      #region Overriden members
      [XmlIgnore]
      public override int ElementLevel => 4;

      [XmlElement("Block")]
      public ObservableCollection<Block> Blocks
      {
        get { return GetItems(x => x.Blocks); }
        set { SetItems(x => x.Blocks, value); }
      }


      #region Implementation of IInfoTypeEl

      /// <summary>
      /// An undefined InfoType falls back to the map-title key. Any other value takes its key from
      /// InfoTypeHelper.
      /// </summary>
      public override string IconKey => InfoType == InfoType.Undefined ? IDHelper.KeyOf(Headings.MapTitle) : InfoTypeHelper.GetKey(InfoType);

      [XmlAttribute]
      public InfoType InfoType { set; get; }
      #endregion

      /// <summary>
      /// Writes a map element with guid and label. Each Block gets PreProcessElements called
      /// immediately before its own WriteToXml, so preprocessing and writing alternate block by
      /// block rather than running as two passes.
      /// </summary>
      public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
      {
        if (!ToPublish)
          return;

        xmlWriter.WriteStartElement("map");
        xmlWriter.WriteAttributeString("guid", this.Guid);
        xmlWriter.WriteStartElement("label");
        if (!string.IsNullOrWhiteSpace(Content))
          xmlWriter.WriteValue(Content);
        xmlWriter.WriteEndElement();

        if (Blocks != null)
        {
          foreach (var item in Blocks)
          {
            item.PreProcessElements();
            item.WriteToXml(xmlWriter, referencedMapInfo);
          }

        }
        xmlWriter.WriteEndElement();
      }

      /// <summary>
      /// XmlSerializer calls this ShouldSerialize method to decide whether the InfoType attribute
      /// is emitted. It is emitted only when InfoTypeHelper.IsNotDefined returns true for the
      /// current value.
      /// </summary>
      public bool ShouldSerializeInfoType()
      {
        return InfoTypeHelper.IsNotDefined(InfoType);
      }

      public override bool CanHaveTargets => true;

      #endregion
    }

    /// <summary>
    /// The content unit under a Map or Section. It has stored Items, while its published output
    /// comes from BlockContent, which is XmlIgnore and so not round-tripped by XmlSerializer.
    /// </summary>
    public class Block : DocParentElement, IInfoTypeEl, IItemHolder, IContinuableElement
    {
      /// <summary>
      /// Built once at type load from the undefined InfoType's key with a "_block" suffix. Block's
      /// own IconKey uses the BlockLabel heading key instead.
      /// </summary>
      public static readonly string UndefinedIconKey = IDHelper.KeyOf(InfoType.Undefined) + "_block";

      #region Overriden members
      [XmlIgnore]
      public override int ElementLevel => 5;
      #endregion

      #region Implementation of IInfoTypeEl
      [XmlIgnore]
      public ISerializableElement BlockContent { get; set; }

      [XmlElement("Item")]
      public ObservableCollection<Item> Items
      {
        get { return GetItems(x => x.Items); }
        set { SetItems(x => x.Items, value); }
      }

      public override string IconKey => InfoType == InfoType.Undefined ? IDHelper.KeyOf(Headings.BlockLabel) : InfoTypeHelper.GetKey(InfoType);

      [XmlAttribute]
      public InfoType InfoType { set; get; }
      #endregion

      #region Implementation of IContinuableElement

      private ObservableCollection<ContinuedElement> _continuedElements = new ObservableCollection<ContinuedElement>();

      [XmlIgnore]
      public ObservableCollection<ContinuedElement> ContinuedElements
      {
        get { return _continuedElements; }
      }
      #endregion

      /// <summary>
      /// Forwards to BlockContent and does nothing when there is no content. Map.WriteToXml calls
      /// it just before writing each block.
      /// </summary>
      public void PreProcessElements()
      {
        BlockContent?.PreProcessElements();
      }

      public string Image { get; set; }

      #region Overriden members

      /// <summary>
      /// The output is a block element with guid, a label, an optional image element whose source
      /// attribute holds Image, and whatever BlockContent writes. Items are not written here, so
      /// published output depends entirely on BlockContent.
      /// </summary>
      public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
      {
        if (!ToPublish)
          return;

        xmlWriter.WriteStartElement("block");
        xmlWriter.WriteAttributeString("guid", this.Guid);
        xmlWriter.WriteStartElement("label");
        if (!string.IsNullOrWhiteSpace(Content))
          xmlWriter.WriteValue(Content);
        xmlWriter.WriteEndElement();
        if (Image != null)
        {
          xmlWriter.WriteStartElement("image");
          xmlWriter.WriteAttributeString("source", Image);
          xmlWriter.WriteEndElement();
        }

        if (BlockContent != null)
          BlockContent.WriteToXml(xmlWriter, referencedMapInfo);

        xmlWriter.WriteEndElement();
      }

      public bool ShouldSerializeInfoType()
      {
        return InfoTypeHelper.IsNotDefined(InfoType);
      }

      /// <summary>
      /// Only this block itself is tested: it returns this when the comparer reports equality,
      /// otherwise null. It never descends into Items.
      /// </summary>
      public override DocElement FindBlock(IComparer<DocElement> comparer, DocElement target)
      {
        if (comparer.Compare(this, target) == 0)
          return this;
        return null;
      }

      /// <summary>
      /// Takes the Items collection and Content from sourceBlock through the normal setters.
      /// InfoType, Image and BlockContent keep their current values.
      /// </summary>
      public void RefreshBlock(Block sourceBlock)
      {
        Items = sourceBlock.Items;
        Content = sourceBlock.Content;
      }

      public override bool CanHaveTargets => true;

      #endregion
    }

    public class MediaItem : Item
    {
      [XmlAttribute(AttributeName = "Src")]
      public string ImagePath { get; set; }
    }
    /// <summary>
    /// The leaf level (6). Every Item subclass, including Table and List, reports the same level.
    /// </summary>
    public class Item : DocParentElement
    {
      #region Overriden members

      [XmlIgnore]
      public override int ElementLevel => 6;

      /// <summary>
      /// The check uses exact runtime types, so Item, UnknownItem, ListItem and MediaItem return
      /// true. ContainerItem, Table and List are not in the set and return false even though they
      /// derive from Item.
      /// </summary>
      public static bool IsNonParent(DocElement el)
      {
        return NonParents.Contains(el.GetType());
      }

      public override string IconKey => IDHelper.KeyOf<Item>();

      /// <summary>
      /// A plain item shows in the outline only when it has errors. Table overrides this to always
      /// show.
      /// </summary>
      public override bool VisibleInOutline()
      {
        return HasErrors;
      }

      static List<Type> NonParents = new List<Type>()
      {
        typeof(Item),
        typeof(UnknownItem),
        typeof(ListItem),
        typeof(MediaItem)
      };

      #endregion
    }

    public class UnknownItem : Item
    {
      #region Overriden members

      public override string IconKey => IDHelper.KeyOf<UnknownItem>();

      #endregion
    }

    /// <summary>
    /// An Item that can hold nested Items, which XmlSerializer reads and writes as Item child
    /// elements. Table and List build on it.
    /// </summary>
    public class ContainerItem : Item, IItemHolder
    {
      [XmlElement("Item")]
      public ObservableCollection<Item> Items
      {
        get { return GetItems(x => x.Items); }
        set { SetItems(x => x.Items, value); }
      }
    }

    public class Table : ContainerItem, IInfoTypeEl
    {
      /// <summary>
      /// Same pattern as Block.UndefinedIconKey but with a "_table" suffix. Unlike Block, Table
      /// does use it as its IconKey when InfoType is undefined.
      /// </summary>
      public static readonly string UndefinedIconKey = IDHelper.KeyOf(InfoType.Undefined) + "_table";

      [XmlIgnore]
      public int Level { set; get; }

      #region Implementation of IInfoTypeEl

      [XmlAttribute]
      public InfoType InfoType { set; get; }
      #endregion

      [XmlIgnore]
      public TableType TableType { get; set; }

      /// <summary>
      /// Serializes the enum name in lower case, for example a member named Simple becomes
      /// "simple". The setter discards the incoming value, so reading a file leaves TableType
      /// unchanged.
      /// </summary>
      [XmlAttribute("TableType")]
      public string TableTypeValue
      {
        get { return TableType.ToString().ToLower(); }
        set { }
      }

      /// <summary>
      /// Not marked XmlIgnore, so XmlSerializer treats it as an element holding the CDATA section.
      /// </summary>
      public XmlCDataSection OuterXml { get; set; }

      #region Overriden members

      public override string IconKey => InfoType == InfoType.Undefined ? UndefinedIconKey : InfoTypeHelper.GetKey(InfoType);

      public bool ShouldSerializeInfoType()
      {
        return InfoTypeHelper.IsNotDefined(InfoType);
      }
      public override bool VisibleInOutline()
      {
        return true;
      }

      #endregion
    }

    public class List : ContainerItem
    {
      [XmlIgnore]
      public int Level { set; get; }

      #region Overriden members

      public override string IconKey => IDHelper.KeyOf<List>();

      [XmlAttribute]
      public string ListStyle { get; set; }


      #endregion
    }

    public class ListItem : Item
    {
      [XmlIgnore]
      public int Level { set; get; }

      /// <summary>
      /// The owning list is not serialized, since a back-reference to a List containing this
      /// item would form a cycle for XmlSerializer.
      /// </summary>
      [XmlIgnore]
      public List List { set; get; }

    }
    #endregion

    #region Properties

    [XmlIgnore]
    public Targets Targets { set; get; }

    [XmlIgnore]
    public TargetsListsDictionary TargetsLists { set; get; }

    /// <summary>
    /// The document sits one level above Publication (0). The ancestor lookups below can fall back
    /// to it when no ancestor slot is filled.
    /// </summary>
    public override int ElementLevel => -1;

    #endregion

    #region Construction

    /// <summary>
    /// Get-only through RootItems and emptied by Clear. WriteToXml publishes only this list, not
    /// the Root* serialization collections.
    /// </summary>
    private List<DocParentElement> _rootItems = new List<DocParentElement>();
    /// <summary>
    /// Holds the Name strings of the six heading types, such as "Publication" and "Block". Item
    /// types are not included. The set is static and mutable, so every document shares the same
    /// instance.
    /// </summary>
    public static HashSet<string> AllHeaders = new HashSet<string>()
      { typeof(FSProDocument.Publication).Name,
        typeof(Part).Name,
        typeof(Chapter).Name,
        typeof(Section).Name,
        typeof(Map).Name,
        typeof(Block).Name};
    /// <summary>
    /// Each new document gets its own empty ImageList. InFolder is not set here, so it must be
    /// assigned before Images.Add is called.
    /// </summary>
    public FSProDocument()
    {
      Name = "FSPro5 Document";
      Images = new ImageList();
    }
    #endregion

    #region Support classes

    /// <summary>
    /// A flat property bag serialized under the DMINFO element. Numeric fields default to 0 when
    /// absent, and all string fields are plain text with no parsing.
    /// </summary>
    public class Info
    {
      #region Properties

      public string Title { get; set; }

      public string Subject { get; set; }

      public string Author { get; set; }

      public string Keywords { get; set; }

      public string Comments { get; set; }

      public string Template { get; set; }

      public string LastAuthor { get; set; }

      public string RevisionNumber { get; set; }

      public string AplicationName { get; set; }

      public string LastPrintDate { get; set; }

      public string CreationDate { get; set; }

      public string LastSaveTime { get; set; }

      public string TotalEditingTime { get; set; }

      public int NumberOfPages { get; set; }

      public int NumberOfWords { get; set; }

      public int NumberOfCharacters { get; set; }

      public string Security { get; set; }

      public string MyProperty { get; set; }

      public string Category { get; set; }

      public string Format { get; set; }

      public string Manager { get; set; }

      public string Company { get; set; }

      public int NumberOfBytes { get; set; }

      public int NumberOfLines { get; set; }

      public int NumberOfParagraphs { get; set; }

      public int NumberOfSlides { get; set; }

      public int NumberOfNotes { get; set; }

      public int NumberOfHiddenSlides { get; set; }

      public int NumberOfMultimediaClips { get; set; }

      public string HyperLInkBase { get; set; }

      public int NumberOfCharacterWithBase { get; set; }

      public string ContentType { get; set; }

      public string ContentStatus { get; set; }

      public string Language { get; set; }

      public string DocumentVersion { get; set; }
      #endregion
    }

    [XmlIgnore]
    public ImageList Images { set; get; }

    /// <summary>
    /// Collects images keyed by generated path names. TemporaryFolder, HasUnsupportedImages and
    /// LeafNames are plain state that this class itself never reads.
    /// </summary>
    public class ImageList
    {
      private const string CommonName = "Image";


      #region Properties
      public string InFolder { set; get; }

      public string TemporaryFolder { set; get; }

      public bool HasUnsupportedImages { set; get; }

      public List<string> LeafNames { get; set; }

      public Dictionary<string, System.Drawing.Image> Items { get; private set; }
      #endregion

      #region Construction
      public ImageList()
      {
        this.Items = new Dictionary<string, System.Drawing.Image>();
      }
      #endregion

      #region Public members

      /// <summary>
      /// Names the image from the current count and stores it under that name. Dictionary.Add
      /// throws if that name is already present, which can happen if an entry was removed from
      /// Items, since the count then drops below the highest number used.
      /// </summary>
      public string Add(Image img)
      {
        string imagePath = GetNextImageName();
        Items.Add(imagePath, img);
        return imagePath;
      }

      #endregion

      #region Private members

      /// <summary>
      /// The name is InFolder combined with "Image" and the count plus one, padded to three digits:
      /// with 2 images stored the next is "Image003", and with 999 stored it is "Image1000".
      /// Path.Combine throws when InFolder is null.
      /// </summary>
      private string GetNextImageName()
      {
        return Path.Combine(InFolder, CommonName + (Items.Count + 1).ToString().PadLeft(3, '0'));
      }

      #endregion
    }
    #endregion

    #region Xml serialization properties

    [XmlElement("DMINFO")]
    public Info DocumentInfo { set; get; }

    /// <summary>
    /// The document can take root headings at any of five levels. Each level is stored in its own
    /// collection, and Create picks one of them.
    /// </summary>
    [XmlElement("Publication")]
    public ObservableCollection<Publication> RootPublications
    {
      get { return GetItems(x => x.RootPublications); }
      set { SetItems(x => x.RootPublications, value); }
    }


    [XmlElement("Part")]
    public ObservableCollection<Part> RootParts
    {
      get { return GetItems(x => x.RootParts); }
      set { SetItems(x => x.RootParts, value); }
    }


    [XmlElement("Chapter")]
    public ObservableCollection<Chapter> RootChapters
    {
      get { return GetItems(x => x.RootChapters); }
      set { SetItems(x => x.RootChapters, value); }
    }


    [XmlElement("Section")]
    public ObservableCollection<Section> RootSections
    {
      get { return GetItems(x => x.RootSections); }
      set { SetItems(x => x.RootSections, value); }
    }


    [XmlElement("Map")]
    public ObservableCollection<Map> RootMaps
    {
      get { return GetItems(x => x.RootMaps); }
      set { SetItems(x => x.RootMaps, value); }
    }

    [XmlIgnore]
    public List<DocParentElement> RootItems
    {
      get { return _rootItems; }
    }
    #endregion

    #region Public members
    public static FSProDocument Create<T>(params T[] items) where T : DocParentElement
    {
      var result = new FSProDocument();
      // Dispatch uses the runtime array type. Because arrays are covariant, a Publication[] also
      // matches Part[], so it is tested first. Arrays of any other element type give an empty
      // document.
      if (items is Publication[])
        result.RootPublications = new ObservableCollection<Publication>(items as Publication[]);
      else if (items is Part[])
        result.RootParts = new ObservableCollection<Part>(items as Part[]);
      else if (items is Chapter[])
        result.RootChapters = new ObservableCollection<Chapter>(items as Chapter[]);
      else if (items is Section[])
        result.RootSections = new ObservableCollection<Section>(items as Section[]);
      else if (items is Map[])
        result.RootMaps = new ObservableCollection<Map>(items as Map[]);

      return result;
    }

    /// <summary>
    /// Runs the base Clear on the document tree and then empties RootItems, which that call does
    /// not touch.
    /// </summary>
    public void Clear()
    {
      Clear(this);
      _rootItems.Clear();
    }

    /// <summary>
    /// Returns true when there are no children. It also returns true when there is exactly one
    /// child and the only misplaced element is an UnknownItem: for example, a document with one
    /// child and MisplacedElements holding a single UnknownItem counts as empty.
    /// </summary>
    public bool IsEmpty()
    {
      return !HasChildren
        || (Children.Count() == 1 && MisplacedElements != null && MisplacedElements.Count == 1 && MisplacedElements[0] is UnknownItem);
    }

    public bool HasAnyErrors()
    {
      return HasAnyErrors(this);
    }

    public void AddElement(IComparer<DocElement> comparer, DocElement target)
    {
    }

    /// <summary>
    /// Publishes RootItems in list order. Each item applies its own ToPublish check. Nothing is
    /// written for the document itself.
    /// </summary>
    public override void WriteToXml(XmlWriter xmlWriter, Dictionary<string, string> referencedMapInfo)
    {
      if (RootItems != null)
      {
        foreach (var item in RootItems)
          item.WriteToXml(xmlWriter, referencedMapInfo);
      }
    }

    /// <summary>
    /// Returns true at once when there are more direct children than maxCount. Otherwise it calls
    /// the two-argument overload for each DocParentElement child with a running position (1, 2,
    /// ...) and stops at the first true.
    /// </summary>
    public bool HasMaxCount(int maxCount)
    {
      if (Children.Count() > maxCount) return true;
      int count = 0;
      foreach (DocParentElement docParentElement in Children.OfType<DocParentElement>())
        if (HasMaxCount(++count, maxCount)) return true;
      return false;
    }
    /// <summary>
    /// Only the first target is used to locate the insertion point, so every target goes under the
    /// same parent. Reversing the seven slots and skipping 7 - level leaves the slots level-1 down
    /// to 0, and the first filled one is the nearest existing ancestor. For a Block (level 5), skip
    /// 2 leaves slots 4..0: if slot 4 is null and slot 3 holds a Section, that Section becomes the
    /// parent. For level 0, every slot is skipped and the document itself is the parent.
    /// </summary>
    public void InsertElements(IComparer<DocElement> comparer, IEnumerable<DocParentElement> targets)
    {
      if (!targets.Any()) return;
      DocParentElement[] ancestors = new DocParentElement[7];
      var firstTarget = targets.First();
      GetLastTree(comparer, firstTarget, ancestors);
      var level = firstTarget.ElementLevel;
      var parent = ancestors.Reverse().Skip(7 - level).FirstOrDefault(x => x != null) ?? this;
      // AutoNewIfNull is static and shared. It is switched on only for this insert and then set
      // back to its earlier value.
      var autoNewIfNull = DocParentElement.AutoNewIfNull;
      DocParentElement.AutoNewIfNull = true;
      // ancestors[level] is whatever GetLastTree put at the target's own level, and it may be
      // null. It is passed along as the existing element at that depth.
      parent.InsertElements(targets, ancestors[level], comparer);
      DocParentElement.AutoNewIfNull = autoNewIfNull;
    }

    /// <summary>
    /// Так как target может указывать на несуществующий родительский элемент (например Parent.level == 1, а target.level == 5)
    /// то нужно получить ближайший родительский с самого вехни уровня. 
    /// Например, для целевого элемента, находящегося на глубине level ==5, 
    /// ElementLevel(DocMap)-> преобразуется в [3], которому далжен соответствовать послений существующий элемент: ancestors[3]
    /// </summary>
    public DocParentElement[] GetElements(IComparer<DocElement> comparer, DocParentElement target)
    {
      DocParentElement[] ancestors = new DocParentElement[7];
      GetLastTree(comparer, target, ancestors);

      var level = target.ElementLevel;
      var parent = ancestors.Reverse().Skip(7 - level).FirstOrDefault(x => x != null) ?? this;
      return new[] { parent, ancestors[level] };
    }
    /// <summary>
    /// A throwaway T is created only to read its ElementLevel. The result is the ancestor slot at
    /// that level cast to T, so it is null when the slot is empty or holds a different type.
    /// </summary>
    public T GetParentElement<T>(IComparer<DocElement> comparer, DocParentElement target) where T : DocParentElement, new()
    {
      DocParentElement[] ancestors = new DocParentElement[7];
      GetLastTree(comparer, target, ancestors);
      return ancestors[new T().ElementLevel] as T;
    }

    #endregion

  }
}
