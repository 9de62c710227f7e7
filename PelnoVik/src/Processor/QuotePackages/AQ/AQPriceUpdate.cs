/*
 * Wraps one PriceUpdate record whose partDescn field holds a JSON object, decoded once in the
 * constructor into a string dictionary. Some properties read that dictionary and others read the
 * record's own fields directly. Reading a key absent from the JSON throws KeyNotFoundException
 * from the dictionary indexer; the null checks only cover keys present with null values.
 * partRemarks builds a short remark from the account code, supplier quote number and current date.
 */
using System;
using System.Collections.Generic;
using PelnoVik.Processor;
using PelnoVik.BrilavelService;
using PelnoVik.Soap;
using PelnoVik.Tools;

namespace PelnoVik.Processor.QuotePackages.AQ
{
	public class AQPriceUpdate
	{
		protected PriceUpdate priceUpdate;
		/// <summary>
		/// Every partRemarks string starts with this prefix, which counts toward its 30-character
		/// limit.
		/// </summary>
		protected string magicHideString = ".C ";

		private Dictionary<string, string> jsonPacket;

		public AQPriceUpdate(PriceUpdate priceUpdate)
		{
			this.priceUpdate = priceUpdate;
			// All indexer and property reads use this dictionary, so later changes to
			// priceUpdate.partDescn are not seen.
			jsonPacket = PelnoVik.Tools.JSON.decode<Dictionary<string, string>>(priceUpdate.partDescn);
		}

		public string this[string key]
		{
			get
			{
				return jsonPacket[key];
			}
		}

		public string typeOfMarkup
		{
			get
			{
				return jsonPacket["typeOfMarkup"];
			}
		}

		public string doesListPriceIncludeMarkup
		{
			get
			{
				return jsonPacket["doesListPriceIncludeMarkup"];
			}
		}

		public string markupPercentage
		{
			get
			{
				return jsonPacket["markupPercentage"];
			}
		}

		public string quoteNumber
		{
			get
			{
				return priceUpdate.quoteNr;
			}
		}
		
		public string lineNumber
		{
			get
			{
				return priceUpdate.LineNo;
			}
		}

		public string accountCode
		{
			get
			{
				// A null value becomes an empty string so it can be joined into partRemarks.
				if(jsonPacket["accountCode"] == null) return "";
				return jsonPacket["accountCode"];
			}
		}

		public string costPrice
		{
			get
			{
				// Null or blank cost becomes "0", so a numeric parse downstream does not fail on
				// empty text.
				if(jsonPacket["costPrice"] == null || jsonPacket["costPrice"] == "") return "0";
				return jsonPacket["costPrice"];
			}
		}

		public string supplierQuoteNumber
		{
			get
			{
				if(jsonPacket["supplierQuoteNr"] == null) return "";
				return jsonPacket["supplierQuoteNr"];
			}
		}

		public string itemType
		{
			get
			{
				if(jsonPacket["itemType"] == null) return "";
				return jsonPacket["itemType"];
			}
		}

		public string insurerPartNumber
		{
			get
			{
				return priceUpdate.insPartNr;
			}
		}

		public string insurerMarkUp
		{
			get
			{
				return priceUpdate.insMarkup;
			}
		}

		public string partRemarks
		{
			get
			{
				// Tries shorter forms until the text fits 30 characters, e.g. account "AB12" and
				// supplier quote "SQ9" give 31 characters here, so the "PC:" form of 25 is used; a
				// hard cut to 30 is the last step.
				string str = magicHideString + "P/Check: " + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("dd/MM/yyyy");
				if(str.Length > 30)
				{
					str = magicHideString + "PC:" + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("dd/MM/yyyy");
				}
				if(str.Length > 30)
				{
					str = magicHideString + "PC:" + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("ddMMyy");
				}
				if(str.Length > 30)
				{
					str = magicHideString + "P:" + accountCode + " " + supplierQuoteNumber + " " + DateTime.Now.ToString("ddMM");
				}
				if(str.Length > 30)
				{
					str = magicHideString + "PC:" + accountCode + " " + supplierQuoteNumber;
				}
				if(str.Length > 30)
				{
					str = str.Substring(0, 30);
				}
				
				return str;
			}
		}

		public string partDescription
		{
			get
			{
				if(jsonPacket["partDescn"] == null) return "";
				return jsonPacket["partDescn"];
			}
		}

		public string quantityRequested
		{
			get
			{ 
				return priceUpdate.QtyRequested;
			}
		}

		public string insurerListPrice
		{
			get
			{
				return priceUpdate.insListPrice;
			}
		}

		public string draftItemId
		{
			get
			{
				return priceUpdate.draftItemID_fPK;
			}
		}

		public string draftId
		{
			get
			{
				return priceUpdate.draftID_fPK;
			}
		}
		public string lastQuotePackageStatusFlag
		{
			get
			{
				return jsonPacket["lastQuotePackageStatusFlag"];
			}
		}
	}
}
