/*
 * Reuses AQPriceUpdate as is, except that the constructor sets the inherited magicHideString to an
 * empty string.
 */
using PelnoVik.Processor.QuotePackages.AQ;
using PelnoVik.BrilavelService;

namespace PelnoVik.Processor.QuotePackages.VQSIGEN
{
    class VQSIGENPriceUpdate : AQPriceUpdate
    {
        public VQSIGENPriceUpdate(PriceUpdate priceUpdate) : base(priceUpdate)
        {
            magicHideString = "";
        }
    }

}
