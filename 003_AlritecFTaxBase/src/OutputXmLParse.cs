/*
 * Builds an XML request whose declaration names GBK encoding, with a kpserver root carrying the
 * given id attribute and a single InputData child. Callers create elements with CreateXmlNode,
 * attach them under InputData or under another node with AppendChild, read the text from OutXml,
 * then call Close.
 */
using System.Linq;
using System.Xml;



namespace Alritec.FTaxBase
{
    public class OutputXmLParse
    {
        /// <summary>
        /// nXMLDoc
        /// </summary>
        private XmlDocument _xmlDoc=null;

        /// <summary>
        /// KPServer
        /// </summary>
        XmlNode kpserver = null;
        /// <summary>
        /// InputData
        /// </summary>
        XmlNode InputData = null;

        public string OutXml
        {
            get
            {
                if (_xmlDoc == null)
                {
                    return "";
                }
                else
                {
                    // OuterXml is a string, so the GBK in the declaration stays text until the
                    // caller encodes it.
                    return _xmlDoc.OuterXml;
                }
            }
        }

        public OutputXmLParse(string funID)
        {
            _xmlDoc = new XmlDocument();
            XmlDeclaration declaration = _xmlDoc.CreateXmlDeclaration("1.0", "GBK", "");
            _xmlDoc.AppendChild(declaration);

            kpserver = _xmlDoc.CreateElement("kpserver", "");
            _xmlDoc.AppendChild(kpserver);
            XmlAttribute xmlAttr = _xmlDoc.CreateAttribute("id");
            xmlAttr.Value = funID;
            kpserver.Attributes.Append(xmlAttr);

            InputData = _xmlDoc.CreateElement("InputData", "");
            kpserver.AppendChild(InputData);
        }

        public void AppendChild(XmlNode ChildNode)
        {
            if (InputData == null)
            {
                Log.Error("根节点为空");
            }
            InputData.AppendChild(ChildNode);
        }

        public void AppendChild(XmlNode ParentNode, XmlNode ChildNode)
        {
            ParentNode.AppendChild(ChildNode);
        }

        public XmlNode CreateXmlNode(string key, string value)
        {
            // Nodes must come from this _xmlDoc, because XmlNode.AppendChild rejects a node
            // created by a different XmlDocument with an ArgumentException.
            XmlElement xmlNode = _xmlDoc.CreateElement(key);
            xmlNode.InnerText = value;
            return xmlNode;
        }

        public void Close()
        {
            if (_xmlDoc != null)
            {
                // After this, OutXml returns an empty string and CreateXmlNode can no longer build
                // nodes.
                _xmlDoc.RemoveAll();
                _xmlDoc = null;
            }
        }
    }
}
