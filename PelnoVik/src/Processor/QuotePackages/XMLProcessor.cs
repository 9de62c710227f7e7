/*
 * Treats XML files as quotes. The constructor builds the base, "autosave" and "archive" folder
 * paths from the database path and makes sure all three folders exist. getQuotesToUpdate wraps
 * each *.xml file in the base and autosave folders in an XMLQuote and keeps those that report a
 * valid quote. clearQuoteToUpdate later moves each handled file into the archive folder, which is
 * never scanned. Each BaseQuote passed in is cast to XMLQuote, so a quote of another type throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoVik.Processor.Quote;
using System.IO;
using PelnoVik.Tools;

namespace PelnoVik.Processor.QuotePackages
{
    class XMLProcessor : BaseQuotePackageProcessor
    {
        public const int id = 9;

        protected string baseDirectory = "";
        protected string archivePath = "";
        protected string autoSavePath = "";

        public XMLProcessor(string hash, string databasePath)
            : base(hash)
        {
            baseDirectory = databasePath + Path.DirectorySeparatorChar;
            autoSavePath = databasePath + Path.DirectorySeparatorChar + "autosave" + Path.DirectorySeparatorChar;
            archivePath = databasePath + Path.DirectorySeparatorChar + "archive" + Path.DirectorySeparatorChar;

            DirectoryInfo di = new DirectoryInfo(baseDirectory);
            if (!di.Exists)
                di.Create();
            // CreateDirectory does nothing when the folder already exists, so building a second
            // processor on the same path does not fail.
            Directory.CreateDirectory(autoSavePath);
            Directory.CreateDirectory(archivePath);

        }
        public override List<BaseQuote> getQuotesToUpdate()
        {
            List<BaseQuote> quotes = new List<BaseQuote>();

            DirectoryInfo di = new DirectoryInfo(baseDirectory);
            // GetFiles reads only the top level of each folder. Files in archive, or deeper under
            // autosave, are never picked up. For example, base/a.xml and autosave/b.xml give two
            // candidates.
            List<FileInfo> allXmls = di.GetFiles("*.xml").ToList();

            di = new DirectoryInfo(autoSavePath);
            allXmls.AddRange(di.GetFiles("*.xml"));

            foreach (FileInfo file in allXmls)
            {
                XMLQuote quote = new XMLQuote(file.FullName);

                // Files that fail validation stay where they are, so every later scan reads them
                // again.
                if (quote.isValidQuote())
                    quotes.Add(quote);
            }
            return quotes;
        }

        public override void clearQuoteToUpdate(List<BaseQuote> quotesToUpdate)
        {
            foreach (BaseQuote quote in quotesToUpdate)
            {
                XMLQuote xmlQuote = (XMLQuote)quote;
                try
                {

                    FileInfo fi = new FileInfo(xmlQuote.getPath());
                    // A failed move only gets logged, so the file stays where it was and the next
                    // scan picks it up again. MoveTo fails if the archive folder already holds a
                    // file with the same name.
                    fi.MoveTo(archivePath + Path.DirectorySeparatorChar + fi.Name);

                }
                catch (Exception e)
                {
                    Debug.writeLine("Failed moving XML file to archive '" + xmlQuote.getQuoteNumber() + "' '" + xmlQuote.getPath() + "' ", e);
                }
            }
        }

        public override bool isQuoteNumberValid(BaseQuote quote)
        {
            XMLQuote xmlQuote = (XMLQuote)quote;

            return xmlQuote.isValidQuote();
        }

        public override PelnoVik.BrilavelService.HeaderLines getHeaderLine(BaseQuote quote)
        {
            XMLQuote xmlQuote = (XMLQuote)quote;
            return xmlQuote.getHeaderLine();
        }

        /// <summary>
        /// filterPattern is not used here, so every line from the XMLQuote is returned.
        /// </summary>
        public override PelnoVik.BrilavelService.DataLines[] getDataLines(BaseQuote quote, string filterPattern)
        {
            XMLQuote xmlQuote = (XMLQuote)quote;
            return xmlQuote.getDataLines();
        }
        
        public override string getFileFilter(BaseQuote quote)
        {
            return "";
        }

        public override void syncPurchaseOrders()
        {
            //noop
        }

        public override void mergePriceUpdates()
        {
            //noop
        }
    }
}
