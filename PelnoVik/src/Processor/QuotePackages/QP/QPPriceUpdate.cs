/*
 * Computes a tax-style amount for a quote line, returned as text, from the insurer markup
 * percentage and list price inherited from AQPriceUpdate.
 */
using System;
using PelnoVik.BrilavelService;
using PelnoVik.Processor.QuotePackages.AQ;

namespace PelnoVik.Processor.QuotePackages.QP
{
    public class QPPriceUpdate : AQPriceUpdate
    {
        public QPPriceUpdate(PriceUpdate priceUpdate) :
            base(priceUpdate)
        {
            magicHideString = "";
        }

        /// <summary>
        /// A config switch or a zero markup gives "0"; otherwise markup "10" on list price "250"
        /// gives Math.Round(25.0, 2), returned as "25".
        /// </summary>
        public String getRateAmount()
        {
            if (Tools.Config.get("Brilavel", "qp_dontCalculate_PRT_TAX_AMT", false))
                return "0";

            double percentage = Double.Parse(insurerMarkUp);

            if (percentage == 0.0)
                return "0";

            double listPrice = Double.Parse(insurerListPrice);

            double quantity = Double.Parse(quantityRequested);

            return Math.Round(listPrice * (percentage / 100), 2).ToString();
        }
    }
}
