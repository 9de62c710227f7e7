/*
 * Maps a price update onto a numeric part-type code, returned as a string, using the insurer part
 * number first and the item type second.
 */
using System.Collections.Generic;
using PelnoVik.Processor;
using PelnoVik.Soap;
using PelnoVik.Tools;
using PelnoVik.Processor.QuotePackages.AQ;


namespace PelnoVik.Processor.QuotePackages.CQ
{
	public class CQPriceUpdate : AQPriceUpdate
	{
		public CQPriceUpdate(PelnoVik.BrilavelService.PriceUpdate priceUpdate) : base(priceUpdate)
		{}

		public string getPartType()
		{
			// The table is rebuilt on every call.
			Dictionary<string, string> partTypes = new Dictionary<string, string>();

			partTypes.Add("Aftermarket", "0");
			partTypes.Add("Exchange", "1");
			partTypes.Add("Used", "2");
			partTypes.Add("OEM", "3");
			partTypes.Add("AFTA", "4");
			partTypes.Add("ALTN", "5");
			partTypes.Add("CAFT", "6");
			 

			// An insurer part number match wins over itemType, e.g. "Genuine" gives "3" whatever
			// the item type; if neither switch matches, the result is the OEM code "3".
			switch(insurerPartNumber)
			{
				case "Special Price":
					return partTypes["Used"];
				case "Used":
				case "Second Hand":
					return partTypes["Used"];
				case "Parallel":
				case "Genuine":
				case "Parallel 75% of List":
					return partTypes["OEM"];
				case "Reconditioned":
				case "Exchange":
					return partTypes["Exchange"];

			}

			switch(itemType)
			{
				case "Used":
					return partTypes["Used"];
				case "AftM":
					return partTypes["Aftermarket"];
				case "Reco":
					return partTypes["Aftermarket"];   // Reco not yet supported
			}

			return partTypes["OEM"];
		}
	
	}
}
