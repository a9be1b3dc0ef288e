/*
 * Builds XML for a request as a tree of nodes and reads fields back out of reply XML. A CADXmlNode
 * holds named children, attributes and values. Indexing a missing child creates and stores it, so
 * root["a"]["b"] builds the tree while it is read. CADXml is the root: XmlSerializer writes it as
 * a "bradedor" element with a version attribute, then each node's WriteXml recurses into its
 * children. Replies are parsed with XmlDocument and fixed XPath paths under
 * bradedor/Results/Result/Output, and the getters return empty lists, 0 or null when the xml is
 * empty or the path is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WebCAD
{
    public class CADXmlNode : IXmlSerializable
    {
        /// <summary>
        /// Children keyed by element name; the key becomes an outer element and the child's Name,
        /// if set, an inner one.
        /// </summary>
        Dictionary<string, CADXmlNode> fNodesList;
        /// <summary>
        /// Plain entries are written as XML attributes, IXmlSerializable ones as nested elements.
        /// </summary>
        Dictionary<string, Object> fAttrList;
        /// <summary>
        /// Leaf values, each written as its own element after all children.
        /// </summary>
        Dictionary<string, Object> fValList;
        String fKey;

        public CADXmlNode this[string name]
        {
            get
            {
                // Reading an absent name adds an empty child, so even a lookup makes it appear in
                // the output as an empty element.
                if (fNodesList.ContainsKey(name))
                {
                    return fNodesList[name];
                }
                else
                {
                    CADXmlNode item = new CADXmlNode();
                    fNodesList[name] = item;
                    return item;
                }
            }
            set
            {
                fNodesList[name] = value;
            }
        }
        public Dictionary<string, Object> Attr { get { return fAttrList; } }
        public Dictionary<string, Object> Value { get { return fValList; } }
        public String Name { get { return fKey; } set { fKey = value; } }

        public CADXmlNode()
        {
            fNodesList = new Dictionary<string, CADXmlNode>();
            fAttrList = new Dictionary<string, Object>();
            fValList = new Dictionary<string, Object>();
        }

        public CADXmlNode(String key)
            : this()
        {
            this.fKey = key;
        }

        public void Clear()
        {
            fNodesList.Clear();
            fAttrList.Clear();
            fValList.Clear();
            // Clearing the name too means the node no longer writes its inner named element.
            fKey = null;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Deserialization is not supported; the class only produces XML.
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            //write nodes
            foreach (KeyValuePair<String, CADXmlNode> i in fNodesList)
            {
                // Example: a child under "Cmd" with Name "Open" and attribute Mode = 1 writes
                // <Cmd><Open Mode="1">…</Open></Cmd>.
                writer.WriteStartElement(i.Key);
                if (i.Value.Name != null)
                    writer.WriteStartElement(i.Value.Name);
                //attrs
                foreach (KeyValuePair<String, Object> first in i.Value.Attr)
                    if (!(first.Value is IXmlSerializable))
                        writer.WriteAttributeString(first.Key, Convert.ToString(first.Value));
                // XmlWriter accepts attributes only before any child content of an element, which
                // is why plain attributes get their own pass before serializable ones open nested
                // elements.
                foreach (KeyValuePair<String, Object> first in i.Value.Attr)
                {
                    if (first.Value is IXmlSerializable)
                    {
                        writer.WriteStartElement(first.Key);
                        (first.Value as IXmlSerializable).WriteXml(writer);
                        writer.WriteEndElement();
                    }
                }
                //nodes   
                i.Value.WriteXml(writer);

                if (i.Value.Name != null)
                    writer.WriteEndElement();
                writer.WriteEndElement();
            }

            //write values
            foreach (KeyValuePair<String, Object> i in fValList)
            {
                writer.WriteStartElement(i.Key);
                // WriteValue formats by XML rules, so a Boolean value is written as "true", while
                // attributes above go through Convert.ToString and give "True".
                writer.WriteValue(i.Value);
                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// XmlSerializer names the root element from this attribute; WriteXml only fills in its
    /// content.
    /// </summary>
    [XmlRoot("bradedor")]
    public class CADXml : CADXmlNode, IXmlSerializable
    {
        /// <summary>
        /// Written as the root's version attribute; the constructor sets it to 2.
        /// </summary>
        int fVersion;

        public CADXml()
        {
            fVersion = 2;
        }

        public new System.Xml.Schema.XmlSchema GetSchema() { return null; }

        public new void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Because CADXml lists IXmlSerializable again, the interface maps to these new members.
        /// The serializer therefore calls this method, and the version attribute lands on the root
        /// before base writes the children.
        /// </summary>
        public new void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("version", fVersion.ToString());
            base.WriteXml(writer);
        }

        public String ToXml()
        {
            // Serialization goes through CADXml.WriteXml; the whole document comes back as one
            // string.
            XmlSerializer ser = new XmlSerializer(typeof(CADXml));
            StringWriter sw = new StringWriter();
            ser.Serialize(sw, this);
            return sw.ToString();
        }

        public static System.Xml.XmlNode GetDocumentNode(string xml, string path)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the text are not fetched while
            // loading; malformed xml makes LoadXml throw.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            // Null when the path matches nothing.
            return doc.SelectSingleNode(path);
        }

        public static List<LayerData> GetLayers(String xml)
        {
            List<LayerData> list = new List<LayerData>();
            if (!String.IsNullOrEmpty(xml))
            {
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/cstTable/SubEntities");
                if (node != null)
                {
                    foreach (XmlNode i in node.ChildNodes)
                    {
                        // Handles arrive as hex with a leading '$', for example "$1A" becomes 26.
                        // Visible must parse as a Boolean such as "True", and a child lacking any
                        // of the three attributes throws.
                        list.Add(new LayerData
                        {
                            Handle = Convert.ToUInt64(i.Attributes["Handle"].Value.TrimStart('$'), 16),
                            Name = i.Attributes["Name"].Value,
                            Visible = Convert.ToBoolean(i.Attributes["Visible"].Value)
                        });
                    }
                }
            }
            return list;
        }
        public static List<LayoutData> GetLayouts(String xml)
        {
            List<LayoutData> list = new List<LayoutData>();
            if (!String.IsNullOrEmpty(xml))
            {
                // Layouts come from the dictionary entry rather than the table used for layers,
                // with the same handle format.
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/cstDictionary/SubEntities");
                if (node != null)
                {
                    foreach (XmlNode i in node.ChildNodes)
                    {
                        list.Add(new LayoutData
                        {
                            Handle = Convert.ToUInt64(i.Attributes["Handle"].Value.TrimStart('$'), 16),
                            Name = i.Attributes["Name"].Value
                        });
                    }
                }
            }
            return list;
        }
        public static List<double> GetBox(string xml)
        {
            List<double> result = new List<double>();
            if (!String.IsNullOrEmpty(xml))
            {
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/@Box");
                if (node != null)
                {
                    // Comma-separated numbers are parsed with the invariant culture, so '.' is
                    // always the decimal point: "0,0,10.5" gives 0, 0 and 10.5. A non-numeric part
                    // throws.
                    foreach (var number in node.Value.ToString().Split(','))
                    {
                        result.Add(Convert.ToDouble(number, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            return result;
        }
        public static void GetBox(String xml, ref float w, ref float h)
        {
            List<double> result = new List<double>();
            if (!String.IsNullOrEmpty(xml))
            {
                // w and h keep their incoming values when the xml is empty or the node is absent;
                // a missing Width or Height attribute throws.
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output");
                if (node != null)
                {
                    w = Convert.ToSingle(node.Attributes["Width"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    h = Convert.ToSingle(node.Attributes["Height"].Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        public static List<double> GetRect(string xml)
        {
            List<double> result = new List<double>();
            if (!String.IsNullOrEmpty(xml))
            {
                // Same comma-separated parsing as GetBox, read from the CADArea element's Rect
                // attribute.
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/CADArea/@Rect");
                if (node != null)
                {
                    foreach (var number in node.Value.ToString().Split(','))
                    {
                        result.Add(Convert.ToDouble(number, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            return result;
        }
        public static double[,] GetMatrix(String xml)
        {
            // Starting from the default matrix means entries not given in the reply keep their
            // default values.
            double[,] matrix = Utils.GetDefaultMatrix();
            if (!String.IsNullOrEmpty(xml))
            {
                // Reads the same Result attribute that GetResult returns as text.
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/@Result");
                if (node != null)
                {
                    var nums = node.Value.ToString().Split(',');
                    for (int i = 0; i < nums.Length; ++i)
                    {
                        // Numbers fill three columns per row in order: index 7 goes to row 2,
                        // column 1, so twelve numbers fill rows 0 to 3.
                        matrix[i / 3, i % 3] = Convert.ToDouble(nums[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            return matrix;
        }
        public static int GetViewMode(String xml)
        {
            if (!String.IsNullOrEmpty(xml))
            {
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/Drawing/@mode");
                if (node != null)
                {
                    // Non-numeric text throws; an absent attribute gives 0.
                    return Convert.ToInt32(node.Value);
                }
            }
            return 0;
        }

        public static System.Drawing.Image GetImage(string xml)
        {
            if (!String.IsNullOrEmpty(xml))
            {
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/@base64");
                if (node != null)
                {
                    // The MemoryStream is left open, as Image.FromStream needs its stream for the
                    // life of the image.
                    return System.Drawing.Image.FromStream(
                            new MemoryStream(
                                Convert.FromBase64String(node.Value)
                                    )
                                     );
                }
            }
            return null;
        }

        public static string GetResult(string xml)
        {
            if (!String.IsNullOrEmpty(xml))
            {
                XmlNode node = GetDocumentNode(xml, "bradedor/Results/Result/Output/@Result");
                // For an attribute node InnerText is its value; an absent attribute gives null.
                return node != null ? node.InnerText : null;
            }
            return null;
        }
    }
}
