/*
 * Reads an assessment XML file into memory, loads it into one shared XmlDocument, and takes the
 * quote number from it. The constructor must run first: it stores the path, loads the document and
 * sets isValid. getHeaderLine and getDataLines then query the same document on demand and stamp
 * each result with quoteNumber. Callers should check isValidQuote first, because after a failed
 * load the document is empty and the getters return sparse results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.IO;

using PelnoVik.BrilavelService;
using PelnoVik.Tools;

namespace PelnoVik.Processor.Quote
{
    /// <summary>
    /// Quote read from an assessment XML file; the quote number comes from the first
    /// AssessmentNumber element.
    /// </summary>
    class XMLQuote : BaseQuote
    {
        /// <summary>
        /// Stays "" only if the constructor is never reached; it is set before any file access, so
        /// failure logs still name the file.
        /// </summary>
        protected string path = "";
        protected Boolean isValid = false;

        /// <summary>
        /// If loading fails, the document stays empty; the getters then find no elements, giving a
        /// header with only version and quote number and an empty data array.
        /// </summary>
        protected XmlDocument xmlDocument = new XmlDocument();
        
        public XMLQuote(string path)
            : base("UNSET")
        {
            try
            {
                this.path = path;
                // A missing or unreadable file throws here and is caught below, so no XML is
                // loaded.
                string content = getXMLFileContent(path);
                // With no resolver, external entities and DTDs are not fetched while the file
                // loads.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(content);

                // Any load or parse failure leaves isValid false; the constructor never throws.
                isValid = parseXML();
            }
            catch (Exception)
            {
                Debug.writeLine("Failed to parse xml file '" + path + "'", ErrorLevel.Error);
            }
        }

        public string getPath()
        {
            return path;
        }

        public bool isValidQuote()
        {
            return isValid;
        }

        protected bool parseXML()
        {
           // The search covers the whole document in document order, so an AssessmentNumber
           // anywhere in the tree is found, not only at the root.
           XmlNodeList list = xmlDocument.GetElementsByTagName("AssessmentNumber");
           if (list.Count == 0)
               return false;
           else
           {
               // InnerText joins all descendant text, so a nested AssessmentNumber element yields
               // the combined text.
               quoteNumber = list[0].InnerText;
               return true;
           }
        }

        public HeaderLines getHeaderLine()
        {
            HeaderLines header = new HeaderLines();

            // If Config.getVersion returns "3", this gives "XML|v3"; with no .ver file it gives
            // "XML|v0".
            header.localAppVersion = "XML|v" + Config.getVersion();
            header.QuoteNo = quoteNumber;

            // The attribute is looked up by its literal qualified name, so the prefix in the file
            // must be exactly "xsi".
            XmlNodeList models = xmlDocument.GetElementsByTagName("Model");
            foreach (XmlNode node in models)
            {
                // Throws NullReferenceException when a Model element lacks an xsi:type attribute.
                string type = node.Attributes["xsi:type"].Value;

                if (type != "FullModelType")
                    continue;

                // Only direct children are read; deeper elements are not visited.
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // Names must match exactly and case-sensitively; a repeated element overwrites
                    // the earlier value.
                    switch (childNode.Name)
                    {
                        case "ManufacturerName":
                            header.VehMake = childNode.InnerText;
                            break;
                        case "ManufDatCode":
                            header.VehYear = childNode.InnerText;
                            break;
                        case "ModelName":
                            header.VehModel = childNode.InnerText;
                            break;
                        case "ModelOptions":
                            header.VehModelNo = childNode.InnerText;
                            break;
                        case "SModelCode":
                            header.VINNo = childNode.InnerText;
                            break;
                        case "VehicleType":
                            header.VehSeries = childNode.InnerText;
                            break;
                        default:
                            // Other fields are matched by substring of the element name, so any
                            // name containing e.g. "GearBox" fills the field; a later match
                            // overwrites an earlier one.
                            if (childNode.Name.Contains("BodyColour"))
                                header.VehColour = childNode.InnerText;
                            if (childNode.Name.Contains("GearBox"))
                                header.VehTransmission = childNode.InnerText;
                            if (childNode.Name.Contains("Originator"))
                                header.EstimatorName = childNode.InnerText;
                            if (childNode.Name.Contains("vehReg"))
                                header.Rego = childNode.InnerText;
                            break;
                    }
                }
                // Only the first Model of FullModelType is used.
                break;
            }

            return header;
        }

        /// <summary>
        /// Builds one DataLines per Part in document order; fields whose elements are absent keep
        /// their DataLines defaults.
        /// </summary>
        public DataLines[] getDataLines()
        {
            List<DataLines> dataList = new List<DataLines>();

            XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Part");
            foreach (XmlNode node in nodeList)
            {
                // A Part element without xsi:type throws and aborts building the whole list.
                string type = node.Attributes["xsi:type"].Value;

                // Only parts of ValidPartType become data lines; all other parts are skipped.
                if (type != "ValidPartType")
                    continue;

                DataLines dataLine = new DataLines();
                dataLine.QuoteNo = quoteNumber;

                foreach (XmlNode childNode in node.ChildNodes)
                {
                    // Element names map onto fields as written here, e.g. GuideNumber fills LineNo
                    // and Amount fills TradePrice; unknown children are ignored.
                    switch (childNode.Name)
                    {
                        case "Amount":
                            dataLine.TradePrice = childNode.InnerText;
                            break;
                        case "BettermentDeductionPcnt":
                            dataLine.AddlQuoteNo = childNode.InnerText;
                            break;
                        case "ChangeAmount":
                            dataLine.ItemType = childNode.InnerText;
                            break;
                        case "DescriptionText":
                            dataLine.Description = childNode.InnerText;
                            break;
                        case "GuideNumber":
                            dataLine.LineNo = childNode.InnerText;
                            break;
                        case "PartNumber":
                            dataLine.PartNR = childNode.InnerText;
                            break;
                    }
                }
                
                dataList.Add(dataLine);
            }
            // No matching parts gives an empty array, not null.
            return dataList.ToArray();
        }

        protected string getXMLFileContent(string path)
        {
            // The whole file is read as text and parsed later with LoadXml, so a read failure and
            // a parse failure end in the same catch in the constructor.
            StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read));
            string contents = reader.ReadToEnd();
            reader.Close();
            return contents;
        }
    }
}
