/*
 * Carries a quote number. ToString returns that number, so a quote can be concatenated straight
 * into text. PPGQuote adds an import status fixed at construction.
 */
using PelnoVik.Tools;

namespace PelnoVik.Processor.Quote
{
    public class BaseQuote
    {
        protected string quoteNumber = "";

        public BaseQuote(string quoteNumber)
        {
            this.quoteNumber = quoteNumber;
        }
        public string getQuoteNumber()
        {
            return this.quoteNumber;
        }

        public override string ToString()
        {
            return this.quoteNumber;
        }
    }

    class PPGQuote : Quote.BaseQuote
    {
        protected string importStatus = "";

        public PPGQuote(string quoteNumber, string importStatus) : base(quoteNumber)
        {
            this.importStatus = importStatus;
        }

        public string getImportStatus()
        {
            return this.importStatus;
        }
    }
}
