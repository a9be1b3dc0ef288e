#pragma warning disable 1591

namespace WebCAD
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;

  using CADImport;
  using FPoint = WebCAD.Engines.FPoint;
  using FRect = WebCAD.Engines.FRect;

  /// <summary>
  /// These classes represent models of commands, which are being used in WebCAD OM & UI
  /// </summary>
   [System.Serializable]
  public class SGXMLGroup : SGXMLEntity
  {
    /// <summary>
    /// List containing nested entities
    /// </summary>
    private List<SGXMLEntity> pSubEntities = new List<SGXMLEntity>();

    /// <summary>
    /// Getter of List containing nested CAD entities.
    /// </summary>
    /// <returns>List of nested entities.</returns>
    public List<SGXMLEntity> getSubEntities()
    {
      return this.pSubEntities;
    }

    /// <summary>
    /// Setter of List containing nested CAD entities.
    /// </summary>
    /// <param name="subEntities">List of entities.</param>
    protected void _RegisterSubEntities(List<SGXMLEntity> subEntities)
    {
      this.pSubEntities.Clear();
      this.pSubEntities.AddRange(subEntities);
    }

    public SGXMLGroup(){}

    public SGXMLGroup(JsonCADObject jsonObj) : base(jsonObj) {}

    /// <summary>
    /// New group with specified name and nested entities
    /// </summary>
    /// <param name="name">Name of group</param>
    /// <param name="entities">Nested entities</param>
    public SGXMLGroup(string name, List<SGXMLEntity> entities)
    {
      base.EntName = name;
      this.pSubEntities.AddRange(entities);
    }

    [XmlAttribute("Name")]
    public string Name { get { return base.EntName; } set { base.EntName = value; } }

  }

  /// <summary>
  /// This class represents Size, Style, and LAYER Tables, which can be hold under SectionTable node
  /// </summary>
  [Serializable]
  public class SGXMLTable : SGXMLGroup
  {
    /// <summary>
    /// Constructor required by serializer.
    /// </summary>
    public SGXMLTable(){}

    /// <summary>
    /// New table with specified name
    /// </summary>
    /// <param name="name">Name of table</param>
    public SGXMLTable(string name, List<SGXMLEntity> entities)
      : base(name, entities){}

    //Base class overrides
    [XmlArray("SubEntities")]
    [XmlArrayItem("cstStyle", typeof(SGXMLStyle))]
    [XmlArrayItem("cstLayer", typeof(SGXMLLayer))]  
    public List<SGXMLEntity> SubEntities
    {
      get { return base.getSubEntities(); }
      set { base._RegisterSubEntities(value); } 
    }
  }

  /// <summary>
  /// This class represents  TABLES Section entity, which holds other SectionTables
  /// </summary>
  [Serializable]
  public class SGXMLSectionTables : SGXMLGroup
  {
    /// <summary>
    /// Constructor required by serializer.
    /// </summary>
    public SGXMLSectionTables(){}

    /// <summary>
    /// New TABLES section with specified name
    /// </summary>
    /// <param name="name">Name of TABLES section</param>
    public SGXMLSectionTables(string name, List<SGXMLEntity> entities)
      : base(name, entities) { }

    //Base class overrides
    [XmlArray("SubEntities")]
    [XmlArrayItem("cstTable", typeof(SGXMLTable))]
    public List<SGXMLEntity> SubEntities
    {
      get { return base.getSubEntities(); }
      set { base._RegisterSubEntities(value); }
    }
  }

  /// <summary>
  /// This class represents BLOCKS Section entity, which could hold other blocks
  /// </summary>
  [Serializable]
  public class SGXMLSectionBlocks : SGXMLGroup
  {
    /// <summary>
    /// Constructor required by serializer.
    /// </summary>
    public SGXMLSectionBlocks(){}

    /// <summary>
    /// New BLOCKS section with specified name
    /// </summary>
    /// <param name="name">Name of BLOCKS section</param>
    public SGXMLSectionBlocks(string name, List<SGXMLEntity> entities)
         : base(name, entities) { }

    //Base class overrides    
    [XmlArray("SubEntities")]
    [XmlArrayItem("cstBlock", typeof(SGXMLBlock))]
    public List<SGXMLEntity> SubEntities
    {
      get { return base.getSubEntities(); }
      set { base._RegisterSubEntities(value); }
    }
  }

  /// <summary>
  /// This class represents Block entity, which could hold other nested entities of different types
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cstBlock")]
  public class SGXMLBlock : SGXMLGroup
  {
    /// <summary>
    /// Constructor required by serializer.
    /// </summary>
    public SGXMLBlock(){}

    public SGXMLBlock(JsonCADObject jsonObj) : base(jsonObj) {}


    //Base class overrides
    [XmlArray("SubEntities")]
    [XmlArrayItem("cstLWPolyline", typeof(SGXMLLWPolyline))]
    [XmlArrayItem("cstText", typeof(SGXMLText))]
    [XmlArrayItem("cstMText", typeof(SGXMLMText))]
    [XmlArrayItem("cstInsert", typeof(SGXMLInsert))]
    public List<SGXMLEntity> SubEntities
    {
      get { return base.getSubEntities(); }
      set { base._RegisterSubEntities(value); }
    }

    /// <summary>
    /// Exporting block entity to CADImport block
    /// </summary>
    /// <param name="loader">Initialized CADNETLoader object.</param>
    public override void ExportToCADNET(CADNETLoader loader)
    {
      //Looking for exist block
      loader.LastBlock = (CADBlock) 
        loader.Converter.Blocks.Find(delegate(CADEntity ent) { return ((CADBlock)ent).Name == base.EntName; });
      if (loader.LastBlock != null)
        return;

      var newBlock = new CADBlock();
      CADBlock curBlock = loader.CurBlock;
      try
      {
        loader.LastBlock = newBlock;
        loader.CurBlock = newBlock;

        newBlock.Name = base.EntName;
        foreach (SGXMLEntity entity in SubEntities)
          entity.ExportToCADNET(loader);
      }
      finally
      {
        loader.CurBlock = curBlock;
        loader.Converter.Loads(newBlock);
        loader.Converter.Blocks.Add(newBlock);
      }
    }
  }

  /// <summary>
  /// This class represents Insert entity, which links to the block object.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cstInsert")]
  public class SGXMLInsert : SGXMLEntity
  {
    /// <summary>
    /// Block object which it relates to 
    /// </summary>
    private SGXMLBlock pBlock;

    /// <summary>
    /// Block object which it relates to
    /// </summary>
    [XmlIgnore]
    public SGXMLBlock Block
    {
      get { return this.pBlock; }
      set { this.pBlock = value; }
    }


    //Added for XML serialization processing
    public SGXMLInsert(){}

    public SGXMLInsert(JsonCADObject jsonObj) : base(jsonObj) { }


    /// <summary>
    /// Block name to insert
    /// </summary>
    [XmlAttribute("blockname")]
    public string BlockName
    {
      get { return (this.pBlock != null) ? this.pBlock.Name : ""; }
      set { if (this.pBlock != null) this.pBlock.Name = value; }
    }

    /// <summary>
    /// Getter and Setter of Point attribute value (from XML)
    /// </summary>
    [XmlAttribute("Point")]
    public string PointCAD { get { return base.entGetPoint(); } set { base.entSetPoint(value); } }

    /// <summary>
    /// Getter and Setter of layer name attribute value 
    /// </summary>
    [XmlAttribute("layer")]
    public string Layer 
    { 
      get { return (EntLayer == null) ? null : EntLayer.Name; } 
      set { if (EntLayer == null && value != null) EntLayer = new SGXMLLayer(); if (EntLayer != null) EntLayer.Name = value;  }
    }

    /// <summary>
    /// Exporting Insert entity to CADImport entity.
    /// </summary>
    /// <param name="loader">Initialized CADNETLoader object.</param>
    public override void ExportToCADNET(CADNETLoader loader)
    {
      var ins = new CADInsert();
      ins.Point = new DPoint(EntPoint.X, EntPoint.Y, EntPoint.Z);

      base.ExportAttrsToCADNET(loader, ins);

      if (this.pBlock != null)
      {
        this.pBlock.ExportToCADNET(loader);
        ins.Block = loader.LastBlock;
      }

      loader.LoadAndAddEntity(ins);
    }
  }


  /// <summary>
  /// This class represents CAD Layer, which must match CAD Layers from which this data was extracted.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cstLayer")]
  public class SGXMLLayer : SGXMLEntity
  {
    /// <summary>
    /// Constructor required by serializer.
    /// </summary>
    public SGXMLLayer() { }

    public SGXMLLayer(JsonCADObject jsonObj) : base(jsonObj) {}

    public SGXMLLayer(string name)
    {
      EntName = name != null ? name : "0";
    }

    [XmlAttribute("Name")]
    public string Name { get { return EntName; } set { EntName = value; } }

    public override void ExportToCADNET(CADNETLoader loader)
    {
      loader.LastLayer = (CADLayer)
        loader.Converter.Layers.Find(delegate(CADEntity ent) { return ((CADLayer)ent).Name == EntName; });
      if (loader.LastLayer != null)
        return;

      var activeLayer = new CADLayer();
      activeLayer.Name = EntName;
      loader.LastLayer = activeLayer;
      loader.Converter.Layers.Add(activeLayer);
    }

  }

  /// <summary>
  /// This class represents CAD Style, which must match CAD Styles from which this data was extracted.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cstStyle")]
  public class SGXMLStyle : SGXMLEntity
  {
    private string fontName = "Arial";
    private string fontFile = WebCADConsts.DefaultFontFile;
    private int fontStyle =  WebCADConsts.DefaultFontStyle;

    /// <summary>
    /// Constructor required by serializer.
    /// </summary>
    public SGXMLStyle(){}

    /// <summary>
    /// Creates style from the font definition of JsonCADObject object.
    /// </summary>
    /// <param name="jsonObj">JsonCADObject object</param>
    public SGXMLStyle(JsonCADObject jsonObj) : base(jsonObj) 
    {
      EntName = (jsonObj.font.style.styleName != null) ? jsonObj.font.style.styleName : "WebCAD_measureStyle";
      _saveString(jsonObj.font.style.fontFile, ref fontFile);
      _saveString(jsonObj.font.style.styleFont, ref fontName);
    }

    /// <summary>
    /// CAD Style name (empty for standard Style)
    /// </summary>
    [XmlAttribute("Name")]
    public string StyleName { get { return EntName; } set { EntName = value; } }

    /// <summary>
    /// CAD Style font file name
    /// </summary>
    [XmlAttribute("PrimaryFont")]
    public string PrimaryFont { get { return fontFile; } set { fontFile = value; } }
    
    /// <summary>
    /// CAD Font name (for TTF definitions) 
    /// </summary>
    [XmlAttribute("FontName")]
    public string FontName { get { return fontName; } set { fontName = value;  } }
  
    /// <summary>
    /// CAD Style font style 
    /// </summary>
    [XmlAttribute("FontStyle")]
    public int FontStyle { get { return fontStyle; } set { fontStyle = value; } }

    public override void ExportToCADNET(CADNETLoader loader)
    {
      //Looking for exist style
      loader.LastStyle = (CADStyle) 
        loader.Converter.Styles.Find(delegate(CADEntity ent) { return ((CADStyle)ent).Name == StyleName; });
      if (loader.LastStyle != null)
        return;

      CADStyle newStyle = loader.LastStyle = new CADStyle();
      newStyle.Name = StyleName;
      newStyle.PrimaryFont = PrimaryFont;
      newStyle.FontName = FontName;
      newStyle.Flags = (short)FontStyle;

      loader.Converter.Styles.Add(newStyle);
    }


    /// <summary>
    /// Helper to save new value, if it is not null.
    /// </summary>
    /// <param name="incVal"></param>
    /// <param name="origVal"></param>
    void _saveString(string incVal, ref string origVal)
    {
      if (incVal != null) origVal = incVal;
    }
  }

  /// <summary>
  /// Helper list of styles, supports quick style access by name 
  /// </summary>
  public class SGXMLStyleList : List<SGXMLStyle>
  {
    /// <summary>
    /// helper method to find style with given name
    /// </summary>
    /// <param name="styleName">name of style to find</param>
    /// <returns>style object, if exist, and null otherwise</returns>
    public SGXMLStyle getStyleByName(string styleName)
    {
      foreach (SGXMLStyle style in this)
        if (style.StyleName == styleName) return style;
      return null;
    }

    /// <summary>
    /// converts current object to list of values
    /// </summary>
    public List<SGXMLEntity> toEntitiesList()
    {
      var ents = new List<SGXMLEntity>();
      ents.AddRange(this);
      return ents;
    }

  }

  /// <summary>
  /// This class represents CAD MText, which must match CAD entities from which this data was extracted.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cstMText")]
  public class SGXMLMText : SGXMLEntity
  {
    /// <summary>
    /// Style of MText object 
    /// </summary>
    private SGXMLStyle pStyle;

    /// <summary>
    /// Empty serializer constructor
    /// </summary>
    public SGXMLMText() { }

    /// <summary>
    /// Filling all base class attributes from JsonCADObject object
    /// </summary>
    /// <param name="jsonObj">JsonCADObject object</param>
    public SGXMLMText(JsonCADObject jsonObj) : base(jsonObj)
    {
      //currently reading  text value
      Height = jsonObj.font.height;
      TextValue = jsonObj.Text.Replace("\n", "\\P");
      if (!EntPoint.Equals(EntPoint1)) 
      { 
        FRect Rect = entGetBBox();
        EntPoint = Rect.TopLeft;
        EntPoint1 = Rect.BottomRight;
      }
    }

    /// <summary>
    /// Style of MText object 
    /// </summary>
    [XmlIgnore]
    public SGXMLStyle TextStyle { get { return this.pStyle; } set { this.pStyle = value; } }

    /// <summary>
    /// Getter and Setter of Color attribute value
    /// </summary>
    [XmlAttribute("Color")]
    public string ColorCAD { get { return base.entGetColor(); } set { base.entSetColor(value); } }

    /// <summary>
    /// Getter and Setter of Height attribute value 
    /// </summary>
    [XmlAttribute("Height")]
    public double Height { get; set; }

    /// <summary>
    /// Getter and Setter of layer name attribute value 
    /// </summary>
    [XmlAttribute("layer")]
    public string Layer 
    { 
      get { return (EntLayer == null) ? null : EntLayer.Name; } 
      set { if (EntLayer == null && value != null) EntLayer = new SGXMLLayer(); if (EntLayer != null) EntLayer.Name = value;  }
    }

    /// <summary>
    /// Getter and Setter of Point attribute value 
    /// </summary>
    [XmlAttribute("Point")]
    public string PointXML { get { return base.entGetPoint(); } set { base.entSetPoint(value); } }

    /// <summary>
    /// Getter and Setter of TextValue attribute value 
    /// </summary>
    [XmlAttribute("TextValue")]
    public string TextValue { get; set; }

    /// <summary>
    /// Getter and Setter of TextStyleName attribute value 
    /// </summary>
    [XmlAttribute("StyleName")]
    public string TextStyleName
    {
      get { return (this.pStyle == null) ? null : this.pStyle.StyleName; }
      set { if (this.pStyle == null) this.pStyle = new SGXMLStyle(); this.pStyle.StyleName = value; }
    }

    /// <summary>
    /// Exporting MText entity to CADImport entity.
    /// </summary>
    /// <param name="loader">Initialized CADNETLoader object.</param>
    public override void ExportToCADNET(CADNETLoader loader)
    {
      var mtext = new CADMText();

      base.ExportAttrsToCADNET(loader, mtext);

      TextStyle.ExportToCADNET(loader);
      mtext.Style = loader.LastStyle;      
      mtext.Text = TextValue;
      mtext.Height = Height;

      // Also mtext uses Point, not TextPoint!!
      mtext.Point = new DPoint(EntPoint.X, EntPoint.Y, EntPoint.Z);
      loader.LoadAndAddEntity(mtext);
    }
  }

  /// <summary>
  /// This class represents CAD Text, which must match CAD entities from which this data was extracted.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cstText")]
  public class SGXMLText : SGXMLEntity
  {
    /// <summary>
    /// Style of Text object 
    /// </summary>
    private SGXMLStyle pStyle;

    /// <summary>
    /// Empty serializer constructor
    /// </summary>
    public SGXMLText() { }

    /// <summary>
    /// Filling all base class attributes from JsonCADObject object
    /// </summary>
    /// <param name="jsonObj">JsonCADObject object</param>
    public SGXMLText(JsonCADObject jsonObj) : base(jsonObj)
    {
      height = jsonObj.font.height;
      horizAlign = jsonObj.HAlign.Value; //required to be not null
      vertAlign = jsonObj.VAlign.Value; //required to be not null
      text = jsonObj.Text;
      rotation = jsonObj.Rotation.Value; //required to be not null
      
      if (jsonObj.Point != null) {
        EntPoint = fixJsonPoint(EntPoint);
      }
      if (jsonObj.Point1 != null) {
        EntPoint1 = fixJsonPoint(EntPoint1);
      }

      if (HAlign == 0 && VAlign == 0)
      {
          if (!EntPoint.Equals(EntPoint1))
          {
              FRect Rect = entGetBBox();
              EntPoint = Rect.TopLeft;
              EntPoint1 = Rect.TopLeft;
          }
        }

    }

    /// <summary>
    /// Style of Text object 
    /// </summary>
    [XmlIgnore]
    public SGXMLStyle TextStyle { get { return this.pStyle; } set { this.pStyle = value; } }

    /// <summary>
    /// Getter and Setter of Color attribute value
    /// </summary>
    [XmlAttribute("Color")]
    public string ColorCAD { get { return entGetColor(); } set { entSetColor(value); } }

    /// <summary>
    /// Height of text 
    /// </summary>
    private double height;

    /// <summary>
    /// Height of text 
    /// </summary>
    [XmlAttribute("Height")]
    public double Height { get { return this.height; } set { this.height = value; } }

    /// <summary>
    /// Getter and Setter of layer name attribute value 
    /// </summary>
    [XmlAttribute("layer")]
    public string Layer 
    {
      get { return (EntLayer == null) ? null : EntLayer.Name; } 
      set { if (EntLayer == null && value != null) EntLayer = new SGXMLLayer(); if (EntLayer != null) EntLayer.Name = value;  }
    }

    /// <summary>
    /// Getter and Setter of Point attribute value 
    /// </summary>
    [XmlAttribute("Point")]
    public string PointXML { get { return entGetPoint(); } set { entSetPoint(value); } }

    /// <summary>
    /// Getter and Setter of Point1 attribute value 
    /// </summary>
    [XmlAttribute("Point1")]
    public string Point1XML { get { return entGetPoint1(); } set { entSetPoint1(value); } }

    /// <summary>
    /// Alignment of text. horizontal
    /// </summary>
    private int horizAlign;

    /// <summary>
    /// Alignment of text. horizontal
    /// </summary>
    [XmlAttribute("HAlign")]
    public int HAlign { get { return this.horizAlign; } set { this.horizAlign = value; } }

    /// <summary>
    /// Alignment of text. vertical 
    /// </summary>
    private int vertAlign;

    /// <summary>
    /// Alignment of text. vertical 
    /// </summary>
    [XmlAttribute("VAlign")]
    public int VAlign { get { return this.vertAlign; } set { this.vertAlign = value; } }

    /// <summary>
    /// Exported text string
    /// </summary>
    string text;

    /// <summary>
    /// Exported text string
    /// </summary>
    [XmlAttribute("Text")]
    public string Text { get { return text; } set { text = value; } }

    /// <summary>
    /// Text rotation angle
    /// </summary>
    double rotation;
    /// <summary>
    /// Text rotation angle
    /// </summary>
    [XmlAttribute("Rotation")]
    public double Rotation { get { return rotation; } set { rotation = value; } }

    /// <summary>
    /// Getter and Setter of TextStyleName attribute value 
    /// </summary>
    [XmlAttribute("StyleName")]
    public string TextStyleName
    {
      get { return (this.pStyle == null) ? null : this.pStyle.StyleName; }
      set { if (this.pStyle == null) this.pStyle = new SGXMLStyle(); this.pStyle.StyleName = value; }
    }

    /// <summary>
    /// Exporting Text entity to CADImport entity.
    /// </summary>
    /// <param name="loader">Initialized CADNETLoader object.</param>
    public override void ExportToCADNET(CADNETLoader loader)
    {
      var txt = new CADText();

      base.ExportAttrsToCADNET(loader, txt);

      TextStyle.ExportToCADNET(loader);
      txt.Style = loader.LastStyle;      
      txt.Text = Text;
      txt.Height = Height;
      txt.Point = new DPoint(EntPoint.X, EntPoint.Y, EntPoint.Z);
      txt.Point1 = new DPoint(EntPoint1.X, EntPoint1.Y, EntPoint1.Z);
      txt.Rotation = (float)Rotation;
      txt.HAlign = (byte)HAlign;
      txt.VAlign = (byte)VAlign;
      loader.LoadAndAddEntity(txt);
    }

    FPoint fixJsonPoint(FPoint p) 
    {
      FPoint fixed_p = p;
      fixed_p.Y = fixed_p.Y - Height; //fixing json height bug
      return fixed_p;
    }
  }

  /// <summary>
  /// This class represents collection of CAD XML entities.
  /// </summary>
  public class SGXMLCommandSet
  {
    /// <summary>
    /// Currently active block.
    /// </summary>
    private SGXMLBlock pBlock;

    /// <summary>
    /// Array of all blocks obtained from CAD XML
    /// </summary>
    private List<SGXMLEntity> pAllBlocks = new List<SGXMLEntity>();

    /// <summary>
    /// Array of CAD layers
    /// </summary>
    private List<SGXMLEntity> pAllLayers = new List<SGXMLEntity>();

    /// <summary>
    /// Array of nested XML entities.
    /// </summary>
    private List<SGXMLEntity> pEntities = new List<SGXMLEntity>();

    /// <summary>
    /// Styles list
    /// </summary>
    private SGXMLStyleList pStyleList = new SGXMLStyleList();

    /// <summary>
    /// Empty Object Constructor
    /// </summary>
    public SGXMLCommandSet()
    {}

    /// <summary>
    /// Adding new entity to current collection. 
    /// </summary>
    /// <param name="entity">Entity to attach.</param>
    public void AddEntity(SGXMLEntity entity)
    {
      if (this.pBlock == null)
        pEntities.Add(entity);
      else
        pBlock.SubEntities.Add(entity);
    }

    /// <summary>
    /// Getting all different xml entities from current collection. 
    /// </summary>
    /// <returns>List of all entities.</returns>
    public List<SGXMLEntity> getAllEntities()
    {
      var EntityList = new List<SGXMLEntity>();
      EntityList.Add(getSectionTables());
      EntityList.Add(getSectionBlocks());      
      EntityList.AddRange(this.pEntities);

      return EntityList;
    }

    /// <summary>
    /// Stores given entity into given list and returns referenced value, of such entity already there
    /// </summary>
    /// <param name="list">Entities list</param>
    /// <param name="entity">Entity</param>
    /// <returns>Entity from list, referenced by passed entity </returns>
    private static SGXMLEntity _storeEnt(List<SGXMLEntity> list, SGXMLEntity entity)
    {
      if (entity == null) return entity;
      foreach (SGXMLEntity entry in list)
      {
        if (entry == entity) return entry;
        if (entry.EntName == entity.EntName) return entry;
      }
      list.Add(entity);
      return entity;
    }

    /// <summary>
    /// Registering and Getting block by name.
    /// </summary>
    /// <param name="block">Block to register.</param>
    /// <returns>Attached block (or original, if no such in same name exist).</returns>
    public SGXMLBlock getBlock(SGXMLBlock block)
    {
      return (SGXMLBlock) _storeEnt(this.pAllBlocks, block);
    }

    /// <summary>
    /// Registering and Getting layer by name.
    /// </summary>
    /// <param name="layer">Layer to register.</param>
    /// <returns>Attached layer (or original, if no such in same name exist).</returns>
    public SGXMLLayer getLayer(SGXMLLayer layer)
    {
      return (SGXMLLayer) _storeEnt(this.pAllLayers, layer);
    }

    /// <summary>
    /// Getting SGXMLLayer by name.
    /// </summary>
    /// <param name="layer">Layer's name to register. It could be null.</param>
    /// <returns>Attached layer or null if no name is defined.</returns>
    public SGXMLLayer getLayer(string layer)
    {
      return (layer == null) ? null : getLayer(new SGXMLLayer(layer));
    }

    /// <summary>
    /// Getting SectionBlocksentity for current command set. As could be seen from description it contains all defined blocks.
    /// </summary>
    /// <returns>SGXMLSectionBlocks entity</returns>
    public SGXMLSectionBlocks getSectionBlocks()
    {
      return new SGXMLSectionBlocks("BLOCKS", this.pAllBlocks);
    }

    /// <summary>
    /// Getting SectionTablesentity for current command set. It contains the STYLE and LAYER tables.
    /// </summary>
    /// <returns>SGXMLSectionTables entity</returns>
    public SGXMLSectionTables getSectionTables()
    {
      var styleTable = new SGXMLTable("STYLE", this.pStyleList.toEntitiesList());
      var layerTable = new SGXMLTable("LAYER", this.pAllLayers);
      return new SGXMLSectionTables("TABLES", new List<SGXMLEntity>() { styleTable, layerTable });
    }

    /// <summary>
    /// Assigning entities from given list
    /// </summary>
    /// <param name="newEntities">List of entities.</param>
    public void assignFormEntitiesList(List<SGXMLEntity> newEntities)
    {
      pStyleList.Clear();
      pEntities.Clear();
      _assignEntities(newEntities);
    }

    /// <summary>
    /// Gathering entities from given list without clearing stored ones
    /// </summary>
    /// <param name="newEntities">List of entities.</param>
    private void _assignEntities(List<SGXMLEntity> newEntities)
    {
      foreach (SGXMLEntity ent in newEntities)
        if (ent is SGXMLGroup)
          _assignEntities(((SGXMLGroup)ent).getSubEntities());
        else if (ent is SGXMLStyle)
          pStyleList.Add((SGXMLStyle)ent);
        else
          pEntities.Add(ent);
    }

    /// <summary>
    /// Getting style by (empty) change name
    /// </summary>
    /// <param name="jsonObj"></param>
    /// <returns>SGXMLStyle, if style with such name already registered, or new SGXMLStyle object</returns>
    public SGXMLStyle getTextStyle(JsonCADObject jsonObj) 
    { 
      SGXMLStyle style = pStyleList.getStyleByName(jsonObj.font.style.styleName);
      if (style == null) {
        style = new SGXMLStyle(jsonObj);
        pStyleList.Add(style);
      }
      return style;
    }

    /// <summary>
    /// Setting current block for entities tree construction.
    /// </summary>
    public SGXMLBlock Block
    {
      get { return this.pBlock; }
      set { this.pBlock = getBlock(value); /* register current block value */ }
    }

    /// <summary>
    /// Assigning current list of entities.
    /// </summary>
    public List<SGXMLEntity> Entities
    {
      get { return this.pEntities; }
      set { this.assignFormEntitiesList(value); }
    }
  }

  /// <summary>
  /// This class represents CAD entity loader, which allows to create .NET CADImport image.
  /// </summary>
  public class CADNETLoader
  {
    /// <summary>
    /// Target CAD Image to fill.
    /// </summary>
    private CADImage pimage = null;

    /// <summary>
    /// Target CAD Image to fill.
    /// </summary>
    public CADConverter Converter { get { return pimage.Converter; } }

    /// <summary>
    /// Current block where we are adding elements.
    /// </summary>
    public CADBlock CurBlock { get; set; }

    /// <summary>
    /// Current Polyline, which previously was created. usefull for polyline concatenation
    /// </summary>
    public CADPolylineBase CurPolyline { get; set; }

    /// <summary>
    /// Last created CAD Block.
    /// </summary>
    public CADBlock LastBlock { get; set; }

    /// <summary>
    /// Last created CAD Layer.
    /// </summary>
    public CADLayer LastLayer { get; set; }

    /// <summary>
    /// Last created CAD Style.
    /// </summary>
    public CADStyle LastStyle { get; set; }

    public CADNETLoader(CADImage image)
    {
      this.pimage = image;
    }

    /// <summary>
    /// Attaching new CAD Entity.
    /// </summary>
    /// <param name="entity">Entity to attach.</param>
    public void AddEntity(CADEntity entity)
    {
      if (CurBlock == null)
        this.pimage.CurrentLayout.AddEntity(entity);
      else
        this.CurBlock.AddEntity(entity);
    }

    /// <summary>
    /// Loading and adding entity in CAD structure.
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void LoadAndAddEntity(CADEntity entity)
    {
      this.Converter.Loads(entity);
      AddEntity(entity);
    }

    /// <summary>
    /// Exporting entities to CADImport image.
    /// </summary>
    /// <param name="commands">Entities definition object, which was created from CAD XML.</param>
    public void LoadEntities(SGXMLCommandSet commands)
    {
      foreach (SGXMLEntity entity in commands.Entities)
        entity.ExportToCADNET(this);
    }
  }

  /// <summary>
  /// This class wraps all XML Entities
  /// </summary>
  [Serializable]
  [XmlRootAttribute("cadsofttools", IsNullable = false)]
  public class SGXMLEntitiesSet
  {
    /// <summary>
    /// Set of XML commands.
    /// </summary>
    [XmlIgnore]
    private SGXMLCommandSet commands;


    /// <summary>
    /// Getter and Setter of XML commands that defines image.
    /// </summary>
    [XmlArray("add")]
    [XmlArrayItem("cstLWPolyline", typeof(SGXMLLWPolyline))]
    [XmlArrayItem("cstStyle", typeof(SGXMLStyle))]
    [XmlArrayItem("cstText", typeof(SGXMLText))]
    [XmlArrayItem("cstMText", typeof(SGXMLMText))]
    [XmlArrayItem("cstInsert", typeof(SGXMLInsert))]
    [XmlArrayItem("cstSectionTables", typeof(SGXMLSectionTables))]
    [XmlArrayItem("cstSectionBlocks", typeof(SGXMLSectionBlocks))]
    public SGXMLEntity[] Entities
    {
      get { return commands.getAllEntities().ToArray(); }
      set { commands.assignFormEntitiesList(new List<SGXMLEntity>(value)); }
    }

    /// <summary>
    /// Defining version for future purposes.
    /// </summary>
    [XmlAttribute("version")]
    public int version = 2;

    /// <summary>
    /// Empty serializer constructor.
    /// </summary>
    public SGXMLEntitiesSet()
    {
      this.commands = new SGXMLCommandSet();
    }

    /// <summary>
    /// Constructor that creates object from JSON objects collection.
    /// </summary>
    /// <param name="entities">JSON objects collection.</param>
    public SGXMLEntitiesSet(JsonCADObject[] entities)
    {
      this.commands = new SGXMLCommandSet();
      foreach (JsonCADObject ent in entities)
        ent.loadXMLCommands(commands);
    }

    /// <summary>
    /// Exporting data to CADImport image (regular .NET structure).
    /// </summary>
    /// <param name="image">Target image to export.</param>
    public void ExportToCADNET(CADImage image)
    {
      var loader = new CADNETLoader(image);
      loader.LoadEntities(this.commands);
    }

    /// <summary>
    /// Overriding ToString method to serialize object to XML.
    /// </summary>
    /// <returns>XML string.</returns>
    public override string ToString()
    {
      var returnval = new System.Text.StringBuilder();
      using (System.IO.StringWriter writer = new System.IO.StringWriter(returnval))
      {
        System.Xml.Serialization.XmlSerializer SX = new System.Xml.Serialization.XmlSerializer(this.GetType());
        SX.Serialize(writer, this);
      }

      return returnval.ToString();
    }
  }

}
