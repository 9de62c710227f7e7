/*
 * Wraps a service PriceUpdate through the AQPriceUpdate base and returns the inherited itemType
 * value from getPartType.
 */
namespace PelnoVik.Processor.QuotePackages.O4B
{
    public class O4BPriceUpdate : PelnoVik.Processor.QuotePackages.AQ.AQPriceUpdate
    {
        public O4BPriceUpdate(PelnoVik.BrilavelService.PriceUpdate priceUpdate)
            : base(priceUpdate)
        {
            
        }
        public string getPartType()
        {
            return this.itemType;
        }
    }
}
