/*
 * Fetches quote numbers from the SOAP service under the processor's hash, sends each quote's
 * header and data lines, uploads matching images, and clears handled numbers back on the service.
 * processQuoteRequest routes special command strings and treats anything else as a quote for
 * sendQuote. Subclasses supply validation, header and data lines, the image file filter and the
 * remaining sync steps. imagesPath and maxImages default to empty and -1, so uploadImages sends
 * nothing unless a subclass sets both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoVik.BrilavelService;
using PelnoVik.Soap;
using PelnoVik.Tools;
using PelnoVik.Tools.Annotations;
using System.IO;
using System.Globalization;
using PelnoVik.Processor.Quote;


namespace PelnoVik.Processor
{
	public abstract class BaseQuotePackageProcessor
	{
		
		public const int id = -1;

		protected string hash = "";
		protected string imagesPath = "";
		protected int maxImages = -1;

		public BaseQuotePackageProcessor(string hash)
		{
			this.hash = hash;
		}

		public virtual bool setup()
		{
			return true;
		}

		public virtual List<BaseQuote> getQuotesToUpdate()
		{
			List<BaseQuote> quotesToUpdate = new List<BaseQuote>();

			try
			{
				string[] requiresUpdate = PCSoap.getList(hash);

				// A null or empty reply from the service gives an empty list.
				if(requiresUpdate == null || requiresUpdate.Length == 0)
					return new List<BaseQuote>();

				foreach(string quoteNumber in requiresUpdate)
					quotesToUpdate.Add(new BaseQuote(quoteNumber));
			}
			catch(Exception ex)
			{
				Debug.writeLine("Getting Quotes To Update Failed: ", ErrorLevel.Warning, ex);
				return new List<BaseQuote>();
			}

			return quotesToUpdate;

		}

		public virtual void clearQuoteToUpdate(List<BaseQuote> quotesToUpdate)
		{
			if(quotesToUpdate == null || quotesToUpdate.Count == 0)
				return;

			 // Clear Quotes Which Requires an update
			try
			{
				List<string> quoteList = new List<string>();

				foreach(BaseQuote q in quotesToUpdate)
					quoteList.Add(q.getQuoteNumber());

				// The same hash used by getList identifies the list, and the whole batch is
				// cleared in one call.
				PCSoap.clearList(hash, quoteList.ToArray());
			}
			catch(Exception ex)
			{
				Debug.writeLine("Clearing list of quotes to update Failed: ", ErrorLevel.Warning, ex);
			}
		}

		public virtual void updateLineNumberItems()
		{}
		
		public virtual void sendAccountsList()
		{}


		public bool sendQuote(BaseQuote quote, string filterPattern)
		{
			if(!isQuoteNumberValid(quote))
				return false;

			HeaderLines header = getHeaderLine(quote);
			DataLines[] data = getDataLines(quote, filterPattern);
	

			// An importId of -1 means the import failed, and no images are uploaded for that
			// quote.
			int importId = PCSoap.sendData(hash, header, data);

			if(importId == -1)
			{
				Debug.writeLine("Import has failed for quote '" + quote.getQuoteNumber() + "'", ErrorLevel.Error);
				return false;
			}

			Debug.writeLine("Starting Image Upload", ErrorLevel.Notice);
			// Images are matched with the subclass's getFileFilter, not the filterPattern passed
			// in, which only goes to getDataLines.
			uploadImages(quote, importId, getFileFilter(quote));
			Debug.writeLine("Ending Image Upload", ErrorLevel.Notice);
			return true;
		}

		public bool processQuoteRequest(BaseQuote quoteNumber, string filterPattern)
		{
			// Commands match case-insensitively; UPDATE_CONFIG and SEND_ERROR_REPORT only return
			// true here.
			switch(quoteNumber.ToString().ToUpperInvariant())
			{
				case "UPDATE_CONFIG":
					return true;

				case "SEND_ERROR_REPORT":
					return true;

				case "SENDACCOUNTS":
					Debug.writeLine("Received Send Accounts Request", ErrorLevel.Notice, ErrorType.PCSoap);
					Debug.writeLine("Starting Send Accounts", ErrorLevel.Notice, ErrorType.Unknown);
					sendAccountsList();
					Debug.writeLine("Ending Send Accounts", ErrorLevel.Notice, ErrorType.Unknown);
					return true;

				default:
					return sendQuote(quoteNumber, filterPattern);

			}
		}

		public virtual bool uploadImages(BaseQuote quote, int importId, string filterPattern)
		{
			DirectoryInfo dir;
			try
			{
				// DirectoryInfo throws on an empty or invalid path, so the default empty
				// imagesPath returns false here.
				dir = new DirectoryInfo(imagesPath);
			}
			catch(Exception)
			{
				return false;
			}

			if(imagesPath == "" || !dir.Exists)
				return false;

			List<FileInfo> files = dir.GetFiles(filterPattern).ToList();
		        int i = 0;	

			foreach(FileInfo jpg in files)
			{
				// Caps uploads at maxImages, so the default of -1 uploads nothing.
				if(i >= maxImages)
					break;

				string imageString = ImageCompressor.compressImageToString(jpg);

				Debug.writeLine("Uploading Image '" + jpg.Name + "'", ErrorLevel.Notice);
				PCSoap.uploadImage(hash, importId, imageString);

				i++;
			}

			return true;
		}

		public abstract bool isQuoteNumberValid(BaseQuote quote);
		public abstract HeaderLines getHeaderLine(BaseQuote quote);
		public abstract DataLines[] getDataLines(BaseQuote quote, string filterPattern);
		public abstract string getFileFilter(BaseQuote quote);
		public abstract void syncPurchaseOrders();
		public abstract void mergePriceUpdates();

		protected int countOccurences(string needle, string haystack)
		{
			// Counts matches from how much the string shrinks once they are removed, e.g. "ab" in
			// "abcab": (5 - 1) / 2 = 2.
			return (haystack.Length - haystack.Replace(needle, "").Length) / needle.Length;
		}

		protected string toSqlNumber(string value)
		{
			// Accepts thousands separators and exponents in invariant culture and prints a plain
			// decimal, e.g. "1,234.50" becomes "1234.50"; text that will not parse throws
			// FormatException.
			return decimal.Parse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture)
				.ToString(CultureInfo.InvariantCulture);
		}

		protected string maxLengthString(string str, int length)
		{
			if(str == null)
				return str;

			// Each double quote in the string costs one extra character, e.g. length 10 with one
			// quote in an 11-character string keeps the first 9.
			int max = length - countOccurences("\"", str);

			if(str.Length > max)
			{
				return str.Substring(0, max);
			}

			return str;
		}

		
	}
}
