/*
 * Models redline entities as serializable objects that round-trip through XML, as a cstLWPolyline
 * element with nested cstVertex items, and can be built from JSON objects. Each entity keeps its
 * attributes in one dictionary keyed by SGXMLWellKnownAttribs, and the XML-facing string
 * properties convert to and from the typed color and point values stored there. Export goes
 * through a CADNETLoader, polyline first. It sets the loader's current polyline, exports layer and
 * color, lets each vertex append itself to that polyline, and then hands the polyline to the
 * loader.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using WebCAD;
using WebCAD.Engines;
using CADImport;

namespace WebCAD
{
    [Serializable]
    public class SGXMLEntity
    {
        /// <summary>
        /// Holds all attribute values; a missing key or null value makes the getters return their
        /// defaults.
        /// </summary>
        Dictionary<SGXMLWellKnownAttribs, Object> m_Attribs = new Dictionary<SGXMLWellKnownAttribs, Object>();

        /// <summary>
        /// Returns defval when the key is missing or its value is null; otherwise it casts, so a
        /// stored value of another type throws InvalidCastException.
        /// </summary>
        private T extractValue<T>(SGXMLWellKnownAttribs attr, T defval)
        {
            object res = null;
            if (!m_Attribs.TryGetValue(attr, out res))
                return defval;
            if (res == null)
                return defval;
            return (T)res;
        }
        private void assignAttributeValue(SGXMLWellKnownAttribs attr, object val)
        {
            // Null values are ignored, so assigning null to EntLayer or EntName keeps any earlier
            // value. Color and point setters bypass this and store directly.
            if (val != null)
                m_Attribs[attr] = val;
        }
        protected Color EntColor
        {
            get
            {
               return extractValue<Color>(SGXMLWellKnownAttribs.Color, Color.Empty);
            }
            set
            {
                m_Attribs[SGXMLWellKnownAttribs.Color] = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public SGXMLLayer EntLayer
        {
            get
            {
                return extractValue<SGXMLLayer>(SGXMLWellKnownAttribs.Layer, null);
            }
            set
            {
                assignAttributeValue(SGXMLWellKnownAttribs.Layer, value);
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string EntName
        {
            get
            {
                return extractValue<string>(SGXMLWellKnownAttribs.Name, "");
            }
            set
            {
                assignAttributeValue(SGXMLWellKnownAttribs.Name, value);
            }
        }
        protected FPoint EntPoint
        {
            get
            {
                return extractValue<FPoint>(SGXMLWellKnownAttribs.Point, FPoint.Zero);
            }
            set
            {
                m_Attribs[SGXMLWellKnownAttribs.Point] = value;
            }
        }
        protected FPoint EntPoint1
        {
            get
            {
                return extractValue<FPoint>(SGXMLWellKnownAttribs.Point1, FPoint.Zero);
            }
            set
            {
                m_Attribs[SGXMLWellKnownAttribs.Point1] = value;
            }
        }
        /// <summary>
        /// String forms used by the XML attributes, converted through the Utils color helpers and
        /// FPoint's SGXML string format.
        /// </summary>
        protected string entGetColor()
        {
            return WebCAD.Utils.ColorCADFromColor(this.EntColor);
        }
        protected string entGetPoint()
        {
            return EntPoint.toSGXMLString();
        }
        protected string entGetPoint1()
        {
            return EntPoint1.toSGXMLString();
        }
        protected void entSetColor(string val)
        {
            this.EntColor = WebCAD.Utils.ColorFromColorCAD(val);
        }
        protected void entSetPoint(string val)
        {
            EntPoint = new FPoint(val);
        }
        protected void entSetPoint1(string val)
        {
            EntPoint1 = new FPoint(val);
        }
        protected FRect entGetBBox()
        {
            // Starts as a zero-size rectangle at EntPoint, then passes EntPoint1 to Expand.
            FRect rc = new FRect(EntPoint, EntPoint);
            rc.Expand(EntPoint1);
            return rc;
        }

        public SGXMLEntity() 
        { 
        }
        public SGXMLEntity(JsonPoint point)
        {
            EntPoint = new FPoint(point);
        }
        public SGXMLEntity(JsonCADObject jsonObj)
        {
            // Only fields present in the JSON are stored; color is parsed as an HTML color such as
            // '#FF0000' or a named color.
            if (jsonObj.color != null)
                EntColor = System.Drawing.ColorTranslator.FromHtml(jsonObj.color);
            if(jsonObj.Point != null)
                EntPoint = new FPoint(jsonObj.Point);
            if (jsonObj.Point1 != null)
                EntPoint1 = new FPoint(jsonObj.Point1);
            if (jsonObj.name != null)
                EntName = jsonObj.name;
        }
        public SGXMLEntity(Dictionary<SGXMLWellKnownAttribs, object> attibs)
        {
            // Copies each entry, including null values, which the getters then treat as unset.
            foreach (KeyValuePair<SGXMLWellKnownAttribs, Object> kv in attibs)
                m_Attribs[kv.Key] = kv.Value;
        }
        public void ExportAttrsToCADNET(CADNETLoader loader, CADEntity entity)
        {
            // The layer is exported first and the entity takes loader.LastLayer right after, so
            // these two steps stay in this order. Color is assigned even when unset, as
            // Color.Empty.
            if (EntLayer != null)
            {
                EntLayer.ExportToCADNET(loader);
                entity.Layer = loader.LastLayer;
            }
            entity.Color = this.EntColor;
        }
        public virtual void ExportToCADNET(CADNETLoader loader)
        {
        }
    }

    [Serializable,System.Xml.Serialization.XmlRoot("cstVertex")]
    public class SGXMLVertex : SGXMLEntity
    {
        public SGXMLVertex() : base() { }
        public SGXMLVertex(JsonPoint point) : base (point) { }
        public SGXMLVertex(JsonCADObject jsonObj) : base(jsonObj) { }

        [System.Xml.Serialization.XmlAttribute("Point")]
        public string PointCAD
        {
            get
            {
                return this.entGetPoint();
            }
            set
            {
                this.entSetPoint(value);
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public FPoint Point
        {
            get
            {
                return EntPoint;
            }
            set 
            {
                EntPoint = value;
            }
        }
        public override void ExportToCADNET(CADNETLoader loader)
        {
            // Appends to loader.CurPolyline, which must already be set;
            // SGXMLLWPolyline.ExportToCADNET sets it before exporting its vertices.
            CADVertex vertex = new CADVertex();
            vertex.Point = new CADImport.DPoint(EntPoint.X, EntPoint.Y, EntPoint.Z);
            loader.CurPolyline.AddEntity(vertex);
        }
    }

    public class SGXMLPolylineBase : SGXMLEntity
    {
        List<SGXMLVertex> m_vertexes = new List<SGXMLVertex>(); 
        public SGXMLPolylineBase() : base() 
        {
        }
        public SGXMLPolylineBase(JsonCADObject jsonObj) : base(jsonObj) 
        {
            // Each JSON point becomes one vertex, in order; PolyPoints must not be null.
            foreach (JsonPoint pt in jsonObj.PolyPoints)
            {
                m_vertexes.Add(new SGXMLVertex(pt));
            }
        }
        protected List<SGXMLVertex> Vertexes
        {
            get
            {
                return m_vertexes;
            }
        }
    }

    [Serializable,System.Xml.Serialization.XmlRoot("cstLWPolyline")]
    public class SGXMLLWPolyline : SGXMLPolylineBase
    {
        public SGXMLLWPolyline() : base() { }
        public SGXMLLWPolyline(JsonCADObject jsonObj) : base(jsonObj) { }

        [System.Xml.Serialization.XmlAttribute("Color")]
        public string ColorCAD
        {
            get
            {
                return entGetColor();
            }
            set
            {
                entSetColor(value);
            }
        }
        [System.Xml.Serialization.XmlAttribute("Point")]
        public string PointCAD
        {
            get
            {
                return entGetPoint();
            }
            set
            {
                entSetPoint(value);
            }
        }
        [System.Xml.Serialization.XmlAttribute("layer")]
        public string Layer
        {
            get
            {
                // The layer name comes from the layer entity's own EntName; no layer means null.
                if(EntLayer == null)
                    return null;
                return EntLayer.EntName;
            }
            set
            {
                // A layer object is created only when a non-null name is assigned; assigning null
                // with no layer does nothing.
                if (EntLayer == null && value != null)
                    this.EntLayer = new SGXMLLayer();
                if (EntLayer != null)
                    this.EntLayer.EntName = value;
            }
        }

        [System.Xml.Serialization.XmlArray("SubEntities")]
        [System.Xml.Serialization.XmlArrayItem("cstVertex", typeof(SGXMLVertex))]
        public List<SGXMLVertex> SubEntities
        {
            get
            {
                return Vertexes;
            }
            set
            {
                // Refills the existing list instead of replacing it, so Vertexes keeps the same
                // instance.
                Vertexes.Clear();
                Vertexes.AddRange(value);
            }
        }

        public override void ExportToCADNET(CADNETLoader loader)
        {
            CADLWPolyLine polyline = new CADLWPolyLine();
            // Set before the vertices export, since each vertex adds itself to loader.CurPolyline.
            loader.CurPolyline = polyline;
            this.ExportAttrsToCADNET(loader, polyline);
            foreach (SGXMLVertex vertex in this.Vertexes)
            {
                vertex.ExportToCADNET(loader);
            }
            // Handed to the loader only after all vertices are attached.
            loader.LoadAndAddEntity(polyline);
        }
    }
} 
