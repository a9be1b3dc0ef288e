#pragma warning disable 1591

namespace WebCAD
{
  using System.Collections.Generic;

  /// <summary>
  /// This Json object represents cartesian point in 3D space. 
  /// </summary>
  public class JsonPoint
  {
    /// <summary>
    /// X dimension value.
    /// </summary>
    public double x { get; set; }

    /// <summary>
    /// Y dimension value.
    /// </summary>
    public double y { get; set; }

    /// <summary>
    /// Z dimension value.
    /// </summary>
    public double z { get; set; }

    /// <summary>
    /// Empty constructor.
    /// </summary>
    public JsonPoint()
    { }

    /// <summary>
    /// Constructor to copy Json Point.
    /// </summary>
    /// <param name="p">Point to copy from.</param>
    public JsonPoint(JsonPoint p)
    {
      this.x = p.x;
      this.y = p.y;
      this.z = p.z;
    }

    /// <summary>
    /// Constructor to create point from 3 coordinates.
    /// </summary>
    /// <param name="x">X dimension value.</param>
    /// <param name="y">Y dimension value.</param>
    /// <param name="z">Z dimension value.</param>
    public JsonPoint(double x, double y, double z)
    {
      this.x = x;
      this.y = y;
      this.z = z;
    }
  }

  /// <summary>
  /// This Json object represents CAD style.
  /// </summary>
  public class JsonStyle
  {
    /// <summary>
    /// CAD style name.
    /// </summary>
    public string styleName { get; set; }

    /// <summary>
    /// CAD style font.
    /// </summary>
    public string styleFont { get; set; }

    /// <summary>
    /// CAD style font file.
    /// </summary>
    public string fontFile { get; set; }
  }

  /// <summary>
  /// This Json object represents CAD font.
  /// </summary>
  public class JsonFont
  {
    /// <summary>
    /// CAD font style.
    /// </summary>
    public JsonStyle style { get; set; }

    /// <summary>
    /// CAD font height.
    /// </summary>
    public double height { get; set; }

    /// <summary>
    /// is_cad flag.
    /// </summary>
    public bool is_cad { get; set; }   
  }

  /// <summary>
  /// This is main object that reflects the JSON object result from CAD extraction.
  /// </summary>
  /// <remarks>It is underlying object for XML extraction.</remarks>
  public class JsonCADObject
  {
    /// <summary>
    /// ACE block to insert. 
    /// </summary>
    public JsonCADObject block { get; set; } 

    /// <summary>
    /// Object color.
    /// </summary>
    public string color { get; set; } 

    /// <summary>
    /// ACE. This is textEnt. 
    /// </summary>
    public JsonCADObject entity { get; set; }  

    /// <summary>
    /// ACE. NESTED ACE Blocks.
    /// </summary>
    public List<JsonCADObject> entities { get; set; } 

    /// <summary>
    /// Collection of polyline points.
    /// </summary>
    public List<JsonPoint> PolyPoints { get; set; }  

    /// <summary>
    /// ACE layer.
    /// </summary>
    public string layer { get; set; } 

    /// <summary>
    /// ACE block. Transformation Matrix.
    /// </summary>
    public List<List<double>> matrix { get; set; }
     
    /// <summary>
    /// ACE. Line star point. Insert Block.
    /// </summary>
    private JsonPoint Point_ { get; set; } 

    /// <summary>
    /// For an Insert node the position lives in row 3 of matrix, so matrix needs at least 4 rows
    /// with at least 3 values each. A row 3 of [10, 20, 0, ...] gives Point (10, 20, 0). Every
    /// other class uses Point_.
    /// </summary>
    public JsonPoint Point {
      get { 
        if (classifyNode() == JsonCADObjectClass.Insert)
          return new JsonPoint(
            this.matrix[3][0], this.matrix[3][1], this.matrix[3][2]);
        else
          return Point_;
      }
      // The class is decided at each access. A value set while block is still null goes to Point_
      // and is hidden once block is set, because the getter then reads the matrix.
      set { 
        if (classifyNode() == JsonCADObjectClass.Insert) {
          this.matrix[3][0] = value.x;
          this.matrix[3][1] = value.y;
          this.matrix[3][2] = value.z;
        } else
          Point_ = value;
      }
    }

      /// <summary>
      /// ACE. Text ance Point. Line end point.
      /// </summary>
    public JsonPoint Point1 { get; set; } 

    /// <summary>
    /// ACE text entity horizontal alignment.
    /// </summary>
    public int? HAlign { get; set; } 

    /// <summary>
    /// ACE text entity vertical alignment.
    /// </summary>
    public int? VAlign { get; set; } 

    /// <summary>
    /// Text entity rotation.
    /// </summary>
    public double? Rotation { get; set; }

    /// <summary>
    /// ACE.
    /// </summary>
    public JsonFont font { get; set; } 

    /// <summary>
    /// ACE. Number of polyline.
    /// </summary>
    public string name { get; set; } 

    /// <summary>
    /// ACE. String. Arrow text.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Color of background.
    /// </summary>
    public string backgroundColor { get; set; } 

    /// <summary>
    /// Collection of CAD entities that creates begin of the line. 
    /// </summary>
    public JsonCADObject left_arrowEnt { get; set; } 

    /// <summary>
    /// Collection of CAD entities that creates end of the line. 
    /// </summary>
    public JsonCADObject right_arrowEnt { get; set; } 

    /// <summary>
    /// Collection of CAD entities that creates the polyline. 
    /// </summary>
    public JsonCADObject polyEnt { get; set; } 

    /// <summary>
    /// CAD text entity that appends into a text.
    /// </summary>
    public JsonCADObject textEnt { get; set; } // ACE

    /// <summary>
    /// Classifies CAD entity.
    /// </summary>
    /// <returns>Class of the node.</returns>
    public JsonCADObjectClass classifyNode()
    {
      // composite nodes, which hold other entities
      if (this.textEnt != null && polyEnt != null)
        return JsonCADObjectClass.Composite;
      // The first matching test wins, so a single arrow makes the node Composite even when it also
      // carries Text or PolyPoints.
      if (this.left_arrowEnt != null)
        return JsonCADObjectClass.Composite;
      if (this.right_arrowEnt != null)
        return JsonCADObjectClass.Composite;

      // simple nodes
      if (this.Text != null || this.font != null)
        if (this.Text == null || !this.Text.Contains("\n"))
            return JsonCADObjectClass.Text;
        else
            return JsonCADObjectClass.MText;
      // Text and font are tested before PolyPoints, block, entities and entity. A node holding
      // several of these is handled only as the first match.
      if (this.PolyPoints != null) 
        return JsonCADObjectClass.Polyline;
      if (this.block != null) 
        return JsonCADObjectClass.Insert;
      if (this.entities != null) 
        return JsonCADObjectClass.Block;
      if (this.entity != null) 
        return JsonCADObjectClass.Redline;

      return JsonCADObjectClass.Undefined;
    }

    /// <summary>
    /// Converts extracted JSON CAD Object to set of XML compatible commands, which could be used to create CAD .NET compatible images (via CadImport).
    /// </summary>
    /// <param name="commands">Set of commands, where new tree of entities will be defined.</param>
    public void loadXMLCommands(SGXMLCommandSet commands)
    {
      // Recursive: child nodes are converted by the same method into the same command set, so
      // layers, blocks and styles are shared by name across the whole tree.
      switch (classifyNode())
      {
        case JsonCADObjectClass.Composite:
            // Children are emitted in this order: text, poly, left arrow, right arrow. The entity
            // list keeps that order.
            if (textEnt != null) { 
                textEnt.loadXMLCommands(commands);
            };
            if (polyEnt != null) {
                polyEnt.loadXMLCommands(commands);
            };
            if (left_arrowEnt != null) {
                left_arrowEnt.loadXMLCommands(commands);
            };
            if (right_arrowEnt != null) {
                right_arrowEnt.loadXMLCommands(commands);
            };
            break;
        case JsonCADObjectClass.Text:
          // The Text path needs font, font.style, HAlign, VAlign and Rotation to be set. A node
          // that classified as Text only through font, with Text null, still reaches here.
          SGXMLText jent = new SGXMLText(this);
          jent.TextStyle = commands.getTextStyle(this);
          // A null layer name gives a null layer, so the entity carries no layer.
          jent.EntLayer = commands.getLayer(layer);
          commands.AddEntity(jent);
          break;
        case JsonCADObjectClass.MText:
          SGXMLMText jmtxt = new SGXMLMText(this);
          jmtxt.TextStyle = commands.getTextStyle(this);
          jmtxt.EntLayer = commands.getLayer(layer);
          commands.AddEntity(jmtxt);
          break;
        case JsonCADObjectClass.Polyline:
          SGXMLLWPolyline lw = new SGXMLLWPolyline(this);
          lw.EntLayer = commands.getLayer(layer);
          commands.AddEntity(lw);
          break;
        case JsonCADObjectClass.Block:
          // Entities added after this block must go back to the enclosing target. The finally
          // restores it even when a child throws.
          SGXMLBlock prev = commands.Block; //storing for insert processing         

          try 
          {
              // getBlock returns any block already registered under the same name, so children of
              // a second same-named block are appended to the first one.
              commands.Block = commands.getBlock(new SGXMLBlock(this));
              foreach (JsonCADObject childEnt in entities)
                  childEnt.loadXMLCommands(commands);
          }
          finally
          {      
              commands.Block = prev; //restoring for insert processing
          }

          break;
        case JsonCADObjectClass.Insert:
          SGXMLInsert jins = new SGXMLInsert(this);
          // The Insert is added to the current target before the block's contents are loaded. It
          // refers to the block instance that getBlock registered.
          jins.Block = commands.getBlock(new SGXMLBlock(this.block));
          jins.EntLayer = commands.getLayer(layer);
          commands.AddEntity(jins);
          // Loading the block node adds its children to the block that getBlock resolves for it,
          // not to the current target. The Block case restores the current target afterwards.
          block.loadXMLCommands(commands);
          break;
        case JsonCADObjectClass.Redline:
          // This writes "markup" into the child node itself, so the child keeps that layer
          // afterwards.
          entity.layer = (entity.layer != null) ? entity.layer : "markup";
          entity.loadXMLCommands(commands);
          break;
        default:
          break;
      }
    }
  }
}
