/*
 * Represents a multiline text entity whose text, alignment, spacing and optional background are
 * turned into a block of child entities placed by a matrix. Loaded drives the process. It first
 * reads the MText extended data, then has MTextParser fill the block, then measures the visible
 * text lines. ApplyAlignment then moves the insertion point, and BuildBackground adds a filled
 * solid and an optional frame. The last step composes the matrix that positions the block.
 * ResolveTextLinks may swap the displayed text for the code 1 value of a linked record, and Text
 * writes go back to that record while it is linked.
 */
namespace CADImport
{
using System;
using System.Collections;
using System.Drawing;
using App.Registration;


/// <summary>
/// Multiline text object
/// </summary>
[Serializable]
public class CADMText : CADInsert
{
    private byte m_align;
    internal DPoint insertPoint;
    protected double textHeight;
    private float m_lsFactor;
    private byte m_lsMethod;
    internal DPoint secondPoint;
    private float m_recwidth;
    private float m_recheight;
    protected CADStyle style;
    private String shorttext;
    internal CADText linkedText;
    internal double storedWidth;
    internal bool isReversed;
    private String longtext;
    private int m_BackgroundFlags;
    private float m_BackgroundScaleFactor;
    private CADColor m_BackgroundColor;
    private int BackTransparency;
    /// <summary>
    /// These ref properties alias storage declared elsewhere, so assigning m_block, m_point, m_rect
    /// or m_pLayer writes straight into those fields.
    /// </summary>
    internal ref CADBlock m_block => ref aqe;
    internal ref DPoint m_point => ref ajw;
    internal ref DRect m_rect => ref box;
    internal ref CADLayer m_pLayer => ref layer;
    internal XtomesList hList => ExtendedData;
    internal DPoint m_basePoint;
    internal ulong m_extName;
    internal HandledObject m_xr;
    private DRect m_Box;
    private float m_angle;
    private CADMatrix? m_blkmat;
    /// <summary>
    /// Predicate used with the linked record to pick the item whose group code is 1, the one
    /// holding the linked text.
    /// </summary>
    private bool m_dataKey(int code) { return code == 1; }


    /// <summary>
    /// CADMText Dispose
    /// </summary>
    public override void Dispose()
    {
        longtext = null;

        style = null;

        linkedText = null;
        base.Dispose();
    }
    
    
    /// <summary>
    /// 1,2,3 mean above,7,8,9 mean below refer to TextAlignment
    /// </summary>
    public byte Align
    {
        get
        {
            return m_align;
        }
        set
        {
            // Values 1 to 9 are kept as given, and 10 is accepted only while linkedText is set.
            // Anything else falls back to 1, so 0 and 12 both become 1.
            if(value > 0 && value < 10)
                m_align = value;
            else if(value == 10 && linkedText != null)
                m_align = 10;
            else
                m_align = 1;
        }
    }
    
    
    /// <summary>
    /// capital letter height
    /// </summary>
    public double Height
    {
        get
        {
            return textHeight;
        }
        set
        {
            textHeight = value;
        }
    }

    /// <summary>
    /// An extra space amplification factor.
    /// </summary>
    public float LineSpacingFactor
    {
        get
        {
            return m_lsFactor;
        }
        set
        {
            m_lsFactor = value;
        }
    }

    public byte LineSpacingStyle
    {
        get
        {
            return m_lsMethod;
        }
        set
        {
            m_lsMethod = value;
        }
    }

    public override DPoint Point
    {
        get
        {
            return m_point;
        }
        set
        {
            m_point = value;
            // Resets the alignment state so the next ApplyAlignment starts again with its first
            // pass instead of treating the point as already adjusted.
            isReversed = false;
        }
    }


    /// <summary>
    /// reference point for above bottom,left-right bounding
    /// </summary>
    public DPoint Point1
    {
        get
        {
            // While the text is oriented by layout, the stored secondPoint is ignored and a fixed
            // X-axis direction is reported.
            if(OrientedByLayout)
                return new DPoint(1,0,0);
            else return secondPoint;
        }
        set
        {
            secondPoint = value;
        }
    }

    public bool OrientedByLayout
    {
        get
        {
            // True only when both annotative tomes are present in the extended data.
            return (hList.FindTome("AcadAnnoPO") != null) &&
                   (hList.FindTome("AcadAnnotative") != null);
        }
        set
        {
            // Turning the flag on adds whichever of the two tomes is missing, each with its
            // default records. Turning it off removes only AcadAnnoPO, which is enough to make the
            // getter return false.
            if (value)
            {
                if (hList.FindTome("AcadAnnoPO") == null)
                {
                    hList.Add(new Xtome("AcadAnnoPO"));
                    hList[hList.Count - 1].tomeList.Add(new Xdata(1070, 1));
                }
                if (hList.FindTome("AcadAnnotative") == null)
                {
                    hList.Add(new Xtome("AcadAnnotative"));
                    hList[hList.Count - 1].tomeList.Add(new Xdata(1000, "AnnotativeData"));
                    hList[hList.Count - 1].tomeList.Add(new Xdata(1002, "{"));
                    hList[hList.Count - 1].tomeList.Add(new Xdata(1070, 1));
                    hList[hList.Count - 1].tomeList.Add(new Xdata(1070, 1));
                    hList[hList.Count - 1].tomeList.Add(new Xdata(1002, "}"));
                }
            }
            else
            {
                hList.RemoveTome("AcadAnnoPO");
            }
        }
    }

    /// <summary>
    /// Height of the text bounding box for autocad chapters 5- version.
    /// </summary>
    public float RectHeight
    {
        get
        {
            return m_recheight;
        }
        set
        {
            m_recheight = value;
        }
    }

    /// <summary>
    /// Width of the text bounding box for autocad chapters 5- version.
    /// </summary>
    public float RectWidth
    {
        get
        {
            return m_recwidth;
        }
        set
        {
            m_recwidth = value;
        }
    }

    public CADStyle Style
    {
        get
        {
            return style;
        }
        set
        {
            style = value;
        }
    }

    /// <summary>
    /// Text representation for MText and include feed lines ('\P' - for DXF format)
    /// </summary>
    public string Text
    {
        get
        {
            // Text from a linked record, once resolved, takes precedence over the text stored on
            // the entity itself.
            return shorttext != null ? shorttext : longtext;
        }
        set
        {
            // While a linked record is in use, the new value is also written into that record's
            // code 1 item so the two stay in agreement.
            if (shorttext != null)
            {
                shorttext = value;
                m_xr.ItemValue(new IntPredicate(m_dataKey), value);
            }
            else
            {
                longtext = value;
            }
        }
    }

    internal string RealText
    {
        get
        {
            return longtext;
        }
    }

    /// <summary>
    /// Name of the entity using the name the main block
    /// </summary>
    public override string EntName
    {
        get
        {
            // Appends the current text, linked or not, to the base name, separated by a space.
            return string.Format("{0} {1}", base.EntName, this.Text);
        }
    }

    public override EntityType EntType
    {
        get
        {
            return EntityType.MText;
        }
    }

    internal override bool Child
    {
        get
        {
            return base.Child;
        }
        set
        {
            // Only the setter is overridden here: it writes m_bChild directly while the getter
            // still goes through the base property.
            m_bChild = value;
        }
    }

    
    /// <summary>
    /// Creates an empty CADMText object.
    /// </summary>
    public CADMText()
    {
        // This sentinel marks the second point as unset, and HasSecond compares against it.
        secondPoint = new DPoint(-93823560581120.0, -93823560581120.0, -93823560581120.0);

        // Empty rather than null, so Text and EntName have a value before any text is assigned.
        longtext = string.Empty;
        shorttext = null;

        m_block = new CADBlock();
        m_lsFactor = 1f;
        m_lsMethod = 1;

        m_BackgroundScaleFactor = 1.5f;

        isReversed = false;
        // Initial value for the transparency that code 441 of the extended data can replace.
        BackTransparency = 11076216;
    }

    /// <summary>
    /// Copies the properties of the source entity to this CADMText entity.
    /// </summary>
    public override void AssignEntity(CADEntity source)
    {
        CADBlock oB = m_block;
        // Children built for the previous text are dropped before copying, because Loaded rebuilds
        // the block from the new text.
        if(oB != null)
            m_block.m_Entities.Clear();

        base.AssignEntity(source);

        if (source is CADMText)
        {
            CADMText tI = source as CADMText;
            m_align = tI.m_align;
            textHeight = tI.textHeight;
            secondPoint = tI.secondPoint;
            // Assigned through the property so the annotative tomes are added or removed on this
            // entity's own extended data.
            OrientedByLayout = tI.OrientedByLayout;
            m_lsFactor = tI.m_lsFactor;
            m_recwidth = tI.m_recwidth;
            m_recheight = tI.m_recheight;
            style = tI.Style;
            m_lsMethod = tI.m_lsMethod;
            // Reads the source's Text, so a source that shows linked text passes that text on as
            // this entity's own stored text.
            longtext = tI.Text;
            m_lineWidth = tI.m_lineWidth;
        }
    }

    internal bool HasSecond
    {
        get
        {
            // Both X and Y must differ from the sentinel set in the constructor.
            return (secondPoint.X != -93823560581120.0) && (secondPoint.Y != -93823560581120.0);
        }
    }

protected override bool ChangeEntityExt(DPoint[] pts, CADConverter conv)
{
                   // Setting Point through the property clears isReversed, so the reload runs both
                   // alignment passes from the new point.
                   Point = pts[0];
                conv.Loads(this);
                    
return true;
}
    /// <summary>
    /// Resolves the text stored in the linked record.
    /// </summary>
 
    internal override void ResolveTextLinks(CADConverter i)
    {
        // The text is encoded only while it serves as a lookup key for the linked record, then
        // decoded back.
        this.longtext = CADConst.EncodeText(longtext);
        m_xr = i.FindEntry(m_extName, SpecialType.Xrecord, longtext);
        this.longtext = CADConst.DecodeText(longtext);
        if (m_xr != null)
        {
            // The code 1 item of the linked record becomes the displayed text through Text.
            shorttext = CADConst.DecodeText(m_xr.ItemValue(new IntPredicate(m_dataKey)).ToString());
        }
    }

internal override void CollectMarkers(CADCollection<CADImport.Professional.Marker> i)
{
// No marker is produced when markers are hidden or there is no collection to add to. Otherwise a
// single marker is placed at the insertion point.
if (CADImage.MarkersHidden() == true) return ;
if (i == null) return ;
DPoint newparam1 = this.Point;
i.Add(new CADImport.Professional.Marker(this, 10, 0, newparam1));

}
    /// <summary>
    /// Loads the entity and builds its text block.
    /// </summary>
    public override void Loaded(CADConverter AConverter)
    {
        ChangeHandle(AConverter);

        // Entities with no style get the converter's default style before parsing needs one.
        if (style == null)
            style = AConverter.StyleByName(CADConst.DefaultStyleName);
        m_block.m_Entities.Clear();
        m_block.m_fDone = false;

        // Runs before Parsing so that line spacing, background settings and transparency from the
        // extended data are already in the fields.
        ReadExtendedData();

        ArrayList cList = null;
        if (Parsing(AConverter, ref cList, CADConst.clByLayer))
        {
            m_block.m_fDone = false;
            AConverter.Loads(m_block);
            m_block.m_CodePage = -1;
            m_Box = DRect.BadRect;
            // Only visible Text children count toward the measured size, and their baseline
            // rectangles are joined. ApplyAlignment uses the resulting width and height.
            for (int i = 0; i < m_block.Count; i++)
            {
                if (m_block.Entities[i].Visibility && m_block.Entities[i].EntType == EntityType.Text)
                    m_Box.Union((m_block.Entities[i] as CADText).BaselineRect);
            }
            double iBW = m_Box.Width;
            double iBH = m_Box.Height;
            m_block.m_offset.Z = 0.0;

            // Aligns only after the block is loaded and measured, since the offsets depend on the
            // text size.
            ApplyAlignment(iBW, iBH);
            m_blkmat = null;

            if (m_pLayer == null)
                m_pLayer = AConverter.LayerByName("0");

            DPoint extr;
            // An explicit second point that differs from the base point sets the rotation from its
            // direction after pre-extrusion. Otherwise the entity's own angle and extrusion are
            // used.
            if (HasSecond && ! object.Equals(this.Point1, this.m_basePoint))
            {
                DPoint toR1 = CADExtrusion.Vector(m_basePoint, Point1);
                extr = CADExtrusion.Vector(Point1, toR1);
                toR1 = Point1;

                CADExtrusion.DoPreExtrusion(ref toR1, extr);
                m_angle = (float)CADConst.RadToDeg(Math.Atan2(toR1.Y, toR1.X));
            }
            else
            {
                m_angle = Angle;
                extr = Extrusion;
            }
            m_rect = m_block.m_box;

            // A background is built only when the flags are non-zero, after m_rect has taken the
            // block box that excludes it.
            if (this.m_BackgroundFlags != 0)
            {
                BuildBackground(this.Converter);
            }

            // Children are first shifted by the reversed block offset, then scaled, then oriented
            // by extrusion and angle, and finally moved to Point. Changing this order changes
            // where the text lands.
            m_mat = new CADMatrix(DPoint.One, CADExtrusion.Reverse(m_block.Offset))*new CADMatrix(Scale, DPoint.Empty);
            m_mat *= CADExtrusion.MatFromExtr(extr, m_angle);
            m_mat *= new CADMatrix(DPoint.One,Point);

            // A bad rectangle, such as one left from an empty block, is left as is rather than
            // transformed.
            if (!DRect.IsBadRect(m_rect))
                m_rect.TransRectCorners(m_mat);
        }
        else
        {
            m_rect = DRect.BadRect;
        }
    }

    protected virtual bool Parsing(CADConverter aConverter, ref ArrayList aList, Color aColor)
    {
        MTextParser tmpCMTP = new MTextParser(aConverter);

        // Tolerance entities parse at paragraph level 1 and always get a non-null cell list. Other
        // entities pass the caller's list, which may be null.
        if (this.GetType() == typeof(CADTolerance))
        {
            tmpCMTP.baseParagraphLevel = 1;
            tmpCMTP.cells = new ArrayList();
            if (aList != null)
                tmpCMTP.cells = aList;
        }
        else
        {
            tmpCMTP.cells = aList;
        }
        tmpCMTP.cellColor = aColor;
        bool result = tmpCMTP.Parse(this, m_block);
        // Hands the parser's cell list back through the ref argument so the caller can see cells
        // it created.
        aList = tmpCMTP.cells;
        return result;
    }


    /// <summary>
    /// MText calculation coordinates
    /// </summary>
    internal void ApplyAlignment(double iBW, double iBH)
    {
        double rw;
        DPoint p;
        DPoint refPt;

        // Saved so the offsets written in the first pass can be thrown away before the second
        // pass.
        DPoint tmp = m_block.m_offset;

        //The point relative reference point
        if (isReversed)
        {
            p = this.m_point;
            refPt = this.insertPoint;
        }
        else
        {
            p	= insertPoint;	
            refPt	= m_point;	
        }

        // The box width is the larger of the stored rectangle width and the measured width. For
        // example, with Align 2, width 10 and Point.X 100, pass one gives insertPoint.X 95. Pass
        // two gives an offset X of 5 and Point.X back at 100.
        rw = (m_recwidth > iBW) ? m_recwidth : iBW;
        if (isReversed) 
            rw = -rw;
        // Align 10 matches no case, so the offset and point keep their current values on this
        // axis.
        switch (Align)
        {
            case 1 :
            case 4 :
            case 7 :
            m_block.m_offset.X = 0.0;
            p.X = refPt.X;
                break;
            case 2 :
            case 5 :
            case 8 :
            m_block.m_offset.X = -rw / 2.0;
            p.X = refPt.X - rw / 2.0;
                break;
            case 3 :
            case 6 :
            case 9 :
            m_block.m_offset.X = -rw;
            p.X = refPt.X - rw;
                break;
        }

        rw = (m_recheight > iBH) ? m_recheight : iBH;
        if(isReversed) 
            rw = -rw;
        switch (Align)
        {
            case 1 :
            case 2 :
            case 3 :
            m_block.m_offset.Y = 0.0;
            p.Y = refPt.Y;
                break;
            case 4 :
            case 5 :
            case 6 :
            // The Y offset uses the measured height only and does not change sign between passes,
            // while the point moves by the larger of rectangle height and measured height.
            m_block.m_offset.Y = -iBH / 2.0;
            p.Y = refPt.Y + rw / 2.0;
                break;
            case 7 :
            case 8 :
            case 9 :
                m_block.m_offset.Y = -iBH;
                p.Y = refPt.Y + rw;
                break;
        }

        // Because isReversed stays true afterwards, a later call does only the second pass unless
        // Point is set again.
        if(!isReversed)
        {
            m_block.m_offset = tmp;
            insertPoint = p;
            isReversed = true;
            ApplyAlignment(iBW, iBH);
        }
        else this.m_point = p;
    }

// Extract the MText attributes from XData records.

    internal void ReadExtendedData()
    {
        Xtome tIem=null;
        // Only the first tome named for MText is read, and the loop stops there.
        foreach(Xtome tI in hList)
        {
            if (tI.Name == CADConst.MTextAppName) {
                tIem=tI;
                break;
            }
        }
        if(tIem==null) return ;
        // Records are applied in order, so a later record overrides an earlier one. Codes 63 and
        // 64 both set the background as an index color, and code 74 is read but ignored.
        foreach(Xdata tK in tIem.Records)
            if(tK!=null) switch(tK.Code)
                 {
                     case 44 :
                     LineSpacingFactor = (float)tK.Data;
                         break;
                     case 45 :
                     BackgroundScaleFactor = (float)tK.Data;
                         break;
                     case 63 :
                     BackgroundColor = new CADColor(CADActiveColor.acIndexColor, (int)tK.Data);
                         break;
                     case 64 :
                     BackgroundColor = new CADColor(CADActiveColor.acIndexColor, (int)tK.Data);
                         break;
                     case 73 :
                     LineSpacingStyle = (byte)tK.Data;
                         break;
                     case 74 :
                         break;
                     case 90 :
                     BackgroundFlags = (int)tK.Data;
                         break;
                     case 441 :
                     BackTransparency = (int)tK.Data;
                         break;
                 }
    }

    internal void BuildBackground(CADConverter AConverter)
    {
        if (!HasBackgroundColor)
            return;

        // The block is loaded first so its box covers the parsed text before the background is
        // sized to it.
        m_block.Loaded(AConverter);

        DRect tBox = m_block.Box;
        // The box is widened to the stored rectangle width when the text is narrower, keeping its
        // left edge.
        if (this.m_recwidth > 0)
            if(tBox.right - tBox.left < m_recwidth)
                tBox.right = tBox.left + Convert.ToDouble(m_recwidth);

        // Factors from 1 to 5 inflate the box by Height times (factor - 1). With Height 2.5 and
        // factor 1.5, the inflation is 1.25. Factors outside that range leave the box unchanged.
        if (m_BackgroundScaleFactor >= 1 && m_BackgroundScaleFactor <= 5)
        {
            double Exp = Height * (m_BackgroundScaleFactor - 1);
            tBox.Inflate(Exp, Exp);
        }
        CADSolid crS;
        // The frame polyline is added only for flags of 16 or more and when the header version is
        // not 10.
        if (AConverter.HeadStruct.Version != 10 && this.m_BackgroundFlags >= 16)
        {
            CADLWPolyLine tLW = CreateFrame(tBox);
            tLW.Loaded(AConverter);
            m_block.AddEntity(tLW);
        }

        crS = CreateBackgroundSolid(tBox);
        m_block.AddEntity(crS);
        // Reversing puts the solid, which was added last, at the front of the list, with the frame
        // after it. The text children are reversed as well.
        m_block.m_Entities.Reverse();
        AConverter.Loads(crS);
    }

    private CADSolid CreateBackgroundSolid(DRect r)
    {
        // The corners are given as top left, top right, bottom left, bottom right, the crossed
        // order a DXF solid uses, unlike the frame below.
        return new CADSolid()
        {
            Point = r.TopLeft,
            Point1 = new DPoint(r.right, r.top, r.z1),
            Point2 = new DPoint(r.left, r.bottom, r.z2),
            Point3 = r.BottomRight,
            Color = this.BackgroundColor.ToArgb(),
            Layer = this.Layer,
        };
    }

    private CADLWPolyLine CreateFrame(DRect r)
    {
        // The frame walks the perimeter clockwise from the top left and takes the entity's own
        // color and layer.
        CADLWPolyLine res = new CADLWPolyLine()
        {
            Closed = true,
            Color = this.Color,
            Layer = this.Layer,
        };
        res.AddEntity(CreateVertex(r.TopLeft));
        res.AddEntity(CreateVertex(new DPoint(r.right, r.top, r.z1)));
        res.AddEntity(CreateVertex(r.BottomRight));
        res.AddEntity(CreateVertex(new DPoint(r.left, r.bottom, r.z2)));

        return res;
    }

    private CADVertex CreateVertex(DPoint dv)
    {
        return new CADVertex(){Point = dv};
    }


    internal override double Thickness
    {
        get
        {
            // Thickness is stored in the line width field, so set values are narrowed to float.
            return m_lineWidth;
        }
        set
        {
            m_lineWidth = (float)value;
        }
    }

    internal bool HasBackgroundColor
    {
        get
        {
            // Any non-zero flag value counts as having a background, and BuildBackground returns
            // at once otherwise.
            return m_BackgroundFlags != 0;
        }
    }

    internal int BackgroundFlags
    {
        get
        {
            return this.m_BackgroundFlags;
        }
        set
        {
            this.m_BackgroundFlags = value;
        }
    }

    internal CADColor BackgroundColor
    {
        get
        {
            return this.m_BackgroundColor;
        }
        set
        {
            this.m_BackgroundColor = value;
        }
    }

    internal int BackgroundTransparency
    {
        get
        {
            return this.BackTransparency;
        }
        set
        {
            this.BackTransparency = value;
        }
    }

    public float BackgroundScaleFactor
    {
        get
        {
            return this.m_BackgroundScaleFactor;
        }
        set
        {
            // The value is clamped to the float range, then made positive. Zero is replaced by 1,
            // so -2 becomes 2 and 0 becomes 1.
            if (value > float.MaxValue) value = float.MaxValue;
            if (value < float.MinValue) value = float.MinValue;
            m_BackgroundScaleFactor = Math.Abs(value);
            if(m_BackgroundScaleFactor == 0)
                m_BackgroundScaleFactor = 1f;
        }
    }
}
}
