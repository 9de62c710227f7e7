/*
 * Wraps one purchase order record from the remote service as read-only string properties. Most
 * properties return fields of the record directly. The rest come from a JSON object held in the
 * record's partDescn field, which the constructor decodes once into a string dictionary that those
 * getters index. Nothing is converted or validated: quantities, prices and dates come back as the
 * strings received.
 */
using System.Collections.Generic;
using PelnoVik.BrilavelService;
using PelnoVik.Database;
using FirebirdSql.Data.FirebirdClient;
using PelnoVik.Tools;
using PelnoVik.Processor.Quote;

namespace PelnoVik.Processor
{
    class PurchaseOrderItem
    {

        /// <summary>
        /// The record is kept as given; every direct property reads from it on each call.
        /// </summary>
        protected PurchaseOrderData_V2 data;
        Dictionary<string, string> jsonPacket;

        public PurchaseOrderItem(PurchaseOrderData_V2 data)
        {
            this.data = data;
            // Decoded once here, so the dictionary reflects partDescn as it was at construction.
            // Each JSON-backed getter indexes it with a fixed key, and Dictionary's indexer throws
            // KeyNotFoundException when that key is absent.
            jsonPacket = JSON.decode<Dictionary<string, string>>(data.partDescn);
        }

        public string dateReceived
        {
            get
            {
                return data.dateReceived;
            }
        }

        public string dateSent
        {
            get
            {
                return data.dateSent;
            }
        }

        public string lineNumber
        {
            get
            {
                return data.LineNo;
            }
        }

        public string partCost
        {
            get
            {
                return data.partCost;
            }
        }

        public string partDescription
        {
            get
            {
                // Returns the partDescn entry inside the JSON, not the raw partDescn field, which
                // holds the whole JSON text.
                return jsonPacket["partDescn"];
            }
        }

        public string partNumber
        {
            get
            {
                return data.partNr;
            }
        }

        public string partRetail
        {
            get
            {
                return data.partRetail;
            }
        }

        public string poId
        {
            get
            {
                return data.poID;
            }
        }

        public string poItemId
        {
            get
            {
                return data.poItemID_PK;
            }
        }

        public string purchaseOrderNumber
        {
            get
            {
                return data.poNumber;
            }
        }

        public string quantityCredited
        {
            get
            {
                return data.qtyCredited;
            }
        }

        public string quantityOrdered
        {
            get
            {
                return data.qtyOrdered;
            }
        }

        public string quantitySupplied
        {
            get
            {
                return data.qtySupplied;
            }
        }

        public string quoteNumber
        {
            get
            {
                return data.quoteNr;
            }
        }

        public string supplierCreditNumber
        {
            get
            {
                return data.supplierCreditNr;
            }
        }

        public string supplierInvoiceNumber
        {
            get
            {
                return data.supplierInvNr;
            }
        }

        public string supplierPartNumber
        {
            get
            {
                return data.supplierPartNr;
            }
        }

        public string accountCode
        {
            get
            {
                // This getter and every one after it read the decoded JSON rather than the record.
                return jsonPacket["accountCode"];
            }
        }

        public string glCode
        {
            get
            {
                return jsonPacket["glCode"];
            }
        }

        public string supplierName
        {
            get
            {
                return jsonPacket["supplierName"];
            }
        }

        public string lastQuotePackageStatusFlag
        {
            get
            {
                return jsonPacket["lastQuotePackageStatusFlag"];
            }
        }

        public string draftId
        {
            get
            {
                // The JSON key names differ in spelling from some property names, such as draftID
                // and listPriceExtendedByQty, so lookups use the JSON spelling.
                return jsonPacket["draftID"];
            }
        }

        public string draftItemId
        {
            get
            {
                return jsonPacket["draftItemID"];
            }
        }

        public string listPriceExtendedByQuantity
        {
            get
            {
                return jsonPacket["listPriceExtendedByQty"];
            }
        }


        public string costPriceExtendedByQuantity
        {
            get
            {
                return jsonPacket["costPriceExtendedByQty"];
            }
        }
    }
}
