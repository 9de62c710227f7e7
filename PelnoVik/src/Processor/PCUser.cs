/*
 * Loads one user's settings, keyed by the hash, and runs that user's quote processing. The
 * constructor calls requestConfig, which gets settings from getConfig. A local ini instance named
 * after the hash is reused while its lastUpdated stamp is under an hour old; otherwise settings
 * are pulled over SOAP, written back, and the service runner's interval is adjusted. requestConfig
 * turns the settings into fields and picks a processor by package id, and isValid reports whether
 * that succeeded. process then drives the chosen processor through setup, quote requests and
 * purchase order syncing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

using FirebirdSql.Data.FirebirdClient;


using PelnoVik.Database;
using PelnoVik.Soap;
using PelnoVik.Tools;
using PelnoVik.BrilavelService;
using PelnoVik.Processor.Quote;

using PelnoVik.Processor.QuotePackages;



namespace PelnoVik.Processor
{
    public class PCUser
    {
        /// <summary>
        /// Identifies the user: it names the local config instance and is the key for the SOAP
        /// config request and for every processor constructed below.
        /// </summary>
        protected string hash;

        /// <summary>
        /// Set true only as the last step of requestConfig, after every parse and the processor
        /// construction succeeded.
        /// </summary>
        protected bool isValidHash = false;

        /// <summary>
        /// The -1 and null values remain when requestConfig throws before reaching the assignments
        /// to these fields.
        /// </summary>
        protected int quotePackage = -1;
        protected int peakInterval = -1;
        protected string peakStartTime = null;
        protected int offPeakInterval = -1;
        protected string offPeakStartTime = null;
        protected string databasePath = null;
        protected string imagesPath = null;
        protected string filterPattern = null;
        /// <summary>
        /// Kept when ReserveSetting4 does not parse as an integer, because each parse failure in
        /// requestConfig is swallowed.
        /// </summary>
        protected int maxImages = 10;

        /// <summary>
        /// Assigned by the switch in requestConfig and left null if configuration fails before
        /// that; process uses it without a null check.
        /// </summary>
        protected BaseQuotePackageProcessor processor = null;

        /// The constructor
        public PCUser(string hash)
        {
            this.hash = hash;

            // Configuration, including a possible remote call and file writes, happens during
            // construction; failures are logged and only leave isValid false.
            requestConfig();
        }

        // Getters
        public bool isValid()
        {
            return isValidHash;
        }

        // Configuration functions

        protected ConfigData pullConfig()
        {

            try
            {
                Debug.writeLine("Requesting config for user '" + hash + "'", ErrorLevel.Notice);
                return PCSoap.getConfig(hash);
            }
            catch (Exception ex)
            {

                Debug.writeLine("Soap failed: ", ErrorLevel.Warning, ex);
                // Null here means the remote call failed; getConfig then keeps the cached settings.
                return null;
            }
        }

        protected ConfigData getConfig()
        {

            // The instance is keyed by the hash, so each user has a separate cached settings file.
            ConfigInstance instance = new ConfigInstance(hash);
            ConfigData data;

            if (instance.exists())
            {
                instance.read();
                string lastUpdated = instance.get("File", "lastUpdated", null);

                // Only a placeholder for the out parameter: TryParseExact overwrites it, and it is
                // read only in the branch where parsing succeeded.
                DateTime dateTime = DateTime.Now.AddYears(-100);

                if (lastUpdated == null)
                {
                    // if there's no config file or it doesnt have the last time updated then update it
                    data = pullConfig();
                    // If the pull failed, data is null, updateConfigFile writes nothing, and the
                    // return below falls back to whatever the instance holds.
                    updateConfigFile(instance, data);
                }
                else if (!DateTime.TryParseExact(lastUpdated, "dd/MM/yy HH:mm:ss", new CultureInfo("en-US"),
                                  DateTimeStyles.None, out dateTime))
                {
                    // if the datetime is invalid then update it
                    data = pullConfig();
                    updateConfigFile(instance, data);
                }
                else
                {
                    // if the datetime is older than an hour then update it 
                    if (dateTime < DateTime.Now.AddHours(-1))
                    {
                        // Example: a stamp written 90 minutes ago is earlier than Now minus one
                        // hour, so settings are pulled again, while one written 30 minutes ago is
                        // reused. The parse format matches the one updateConfigFile writes, so the
                        // stamp round-trips.
                        data = pullConfig();
                        updateConfigFile(instance, data);
                    }
                    else
                        data = createConfigDataFromInstance(instance);
                }
            }
            else
            {
                // if the config file doesnt exist
                data = pullConfig();
                updateConfigFile(instance, data);
            }
            // When a pull failed, cached values are used instead. Keys absent from the instance
            // come back as "Unknown", which makes int.Parse in requestConfig throw and leaves the
            // user invalid.
            return data ?? createConfigDataFromInstance(instance);
        }

        /// Update the service runner config file (an ini file) to reflect any changes to the peak and off-peak time.
        /// The service runner handles running the program on set intervals, so we want to update those settings
        /// so the program can run more or less often in peak times.
        protected void updateServiceRunnerConfig(ConfigData configData)
        {
            // Only an existing ServiceRunner instance is edited; none is created here.
            ConfigInstance instance = new ConfigInstance("ServiceRunner");
            if (!instance.exists()) return;

            instance.read();

            // for each program key
            Dictionary<string, string> keys = instance.getDomainKeysStartingWith("Application", "program");
            foreach (string programKey in keys.Keys)
            {
                string programDomain = keys[programKey];
                string execvalue = instance.get(programDomain, "exec", "NO MATCH1234");
                // Only the program section whose exec value equals this process's entry assembly
                // file name is changed; "NO MATCH1234" is the value used when a section has no
                // exec key.
                if (execvalue != Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location))
                    continue;
                // DateTime.Parse of a time-only value such as "08:00" gives that time today. With
                // start 08:00 and end 18:00, at 12:00 the peak interval is written, and at exactly
                // 08:00 or 18:00 the strict comparisons pick off-peak. A start later than the end
                // never matches, so off-peak is used. A value such as "Unknown" makes Parse throw;
                // that exception reaches requestConfig's catch through getConfig.
                DateTime peakStart = DateTime.Parse(configData.ConfigPeakStart);
                DateTime peakEnd = DateTime.Parse(configData.ConfigPeakEnd);

                if (DateTime.Now > peakStart && DateTime.Now < peakEnd)
                {
                    instance.set(programDomain, "everyNSeconds", configData.ConfigIntervalPeak);
                }
                else
                {
                    instance.set(programDomain, "everyNSeconds", configData.ConfigIntervalOff);
                }

                // we call the write inside the loop since we only want to do it once and break out
                instance.write();
                break;

            }
        }

        protected void updateConfigFile(ConfigInstance instance, ConfigData data)
        {
            // A null from a failed pull leaves the file and its old stamp untouched, so the next
            // PCUser for this hash tries the pull again once the stamp is over an hour old.
            if (data == null) return;
            // Written in the exact format getConfig parses, using local time.
            instance.set("File", "lastUpdated", DateTime.Now.ToString("dd/MM/yy HH:mm:ss", new CultureInfo("en-US")));
            instance.set("Config", "ConfigID", data.ConfigID);
            instance.set("Config", "ConfigPath", data.ConfigPath);
            instance.set("Config", "ConfigPeakStart", data.ConfigPeakStart);
            instance.set("Config", "ConfigPeakEnd", data.ConfigPeakEnd);
            instance.set("Config", "ConfigIntervalOff", data.ConfigIntervalOff);
            instance.set("Config", "ConfigIntervalPeak", data.ConfigIntervalPeak);
            instance.set("Config", "setting1", data.ReserveSetting1);
            instance.set("Config", "setting2", data.ReserveSetting2);
            instance.set("Config", "setting3", data.ReserveSetting3);
            instance.set("Config", "setting4", data.ReserveSetting4);
            instance.set("Config", "setting5", data.ReserveSetting5);

            instance.write();
            // The service runner interval is only adjusted after fresh settings were pulled, not
            // when cached ones are reused.
            updateServiceRunnerConfig(data);
        }

        protected ConfigData createConfigDataFromInstance(ConfigInstance instance)
        {
            ConfigData data = new ConfigData();
            // "Unknown" stands for a missing key; for the numeric keys it later fails int.Parse in
            // requestConfig.
            data.ConfigID = instance.get("Config", "ConfigID", "Unknown");
            data.ConfigPath = instance.get("Config", "ConfigPath", "Unknown");
            data.ConfigPeakStart = instance.get("Config", "ConfigPeakStart", "Unknown");
            data.ConfigPeakEnd = instance.get("Config", "ConfigPeakEnd", "Unknown");
            data.ConfigIntervalOff = instance.get("Config", "ConfigIntervalOff", "Unknown");
            data.ConfigIntervalPeak = instance.get("Config", "ConfigIntervalPeak", "Unknown");
            data.ReserveSetting1 = instance.get("Config", "setting1", "Unknown");
            data.ReserveSetting2 = instance.get("Config", "setting2", "Unknown");
            data.ReserveSetting3 = instance.get("Config", "setting3", "Unknown");
            data.ReserveSetting4 = instance.get("Config", "setting4", "Unknown");
            data.ReserveSetting5 = instance.get("Config", "setting5", "Unknown");
            return data;
        }

        protected void requestConfig()
        {

            try
            {
                ConfigData data = getConfig();

                // Any parse failure here jumps to the catch, skipping the switch and leaving
                // isValidHash false.
                quotePackage = int.Parse(data.ConfigID);
                peakInterval = int.Parse(data.ConfigIntervalPeak);
                peakStartTime = data.ConfigPeakStart;
                offPeakInterval = int.Parse(data.ConfigIntervalOff);
                // Off-peak time begins where peak ends, so the peak end is stored as the off-peak
                // start.
                offPeakStartTime = data.ConfigPeakEnd;
                databasePath = data.ConfigPath;
                imagesPath = data.ReserveSetting2;


                // The case labels are the processor classes' id constants; an id matching none of
                // them falls to the default branch and gets a PPGProcessor.
                switch (this.quotePackage)
                {
                    case AQProcessor.id: filterPattern = data.ReserveSetting3;
                        try
                        {
                            // A missing or non-numeric ReserveSetting4 leaves maxImages at its
                            // previous value, initially 10.
                            maxImages = int.Parse(data.ReserveSetting4);
                        }
                        catch (Exception e) { }

                        processor = new AQProcessor(hash, databasePath, imagesPath, maxImages);
                        break;

                    case QPProcessor.id: filterPattern = data.ReserveSetting3;
                        try { maxImages = int.Parse(data.ReserveSetting4); }
                        catch (Exception e) { }
                        
                        processor = new QPProcessor(hash, databasePath, imagesPath, maxImages);
                        break;
                    case VQSIGENProcessor.id:
                        filterPattern = data.ReserveSetting3;
                        try { maxImages = int.Parse(data.ReserveSetting4); }
                        catch (Exception e) { }

                        processor = new VQSIGENProcessor(hash, databasePath, imagesPath, maxImages);
                        break;
                    case XMLProcessor.id:
                        // For the XML processor the filter comes from ReserveSetting1, not ReserveSetting3, and
                        // the parsed maxImages is not passed on.
                        filterPattern = data.ReserveSetting1;
                        try { maxImages = int.Parse(data.ReserveSetting4); }
                        catch (Exception e) { }
                        // XML processor
                        processor = new XMLProcessor(hash, databasePath);
                        break;

                    case O4BProcessor.id:
                        // For O4B, ReserveSetting1 is the picture location rather than a filter,
                        // so filterPattern is not set and stays null.
                        string pictureLocation = data.ReserveSetting1;
                        try { maxImages = int.Parse(data.ReserveSetting4); }
                        catch (Exception e) { }

                        processor = new O4BProcessor(hash, databasePath, pictureLocation, maxImages);
                        break;
                    case CQProcessor.id:
                        try { maxImages = int.Parse(data.ReserveSetting4); }
                        catch (Exception e) { }
                        // CQ passes the three reserve settings straight through and sets no
                        // filterPattern, so it stays null.
                        processor = new CQProcessor(hash, databasePath, data.ReserveSetting1, data.ReserveSetting2, data.ReserveSetting3, maxImages);
                        break;
                    default:
                        // The default branch also takes its filter from ReserveSetting1.
                        filterPattern = data.ReserveSetting1;
                        try { maxImages = int.Parse(data.ReserveSetting4); }
                        catch (Exception e) { }

                        // PPG processor
                        processor = new PPGProcessor(hash, databasePath, imagesPath, maxImages);
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.writeLine("Failed parsing config data: ", ErrorLevel.Warning, e);
                return;
            }

            // Reached only when nothing above threw.
            this.isValidHash = true;
        }

        protected bool doProcessOrders()
        {

            // Always true, so process runs the purchase order steps on every pass.
            return true;
        }

        /// Process this user
        public void process()
        {
            // Needs isValid() to be true, since processor is only assigned when configuration
            // succeeded and is dereferenced here without a check.
            Debug.writeLine("Starting processing for user '" + hash + "'", ErrorLevel.Notice);


            Debug.writeLine("Setting up processor", ErrorLevel.Notice);
            // setup is performed every time so the processor refreshes any cached stuff from the database
            if (!processor.setup())
            {
                Debug.writeLine("Failed setting up processor stopping processing", ErrorLevel.Error);
                return;
            }

            // process its quotes
            List<BaseQuote> quotesToUpdate = processor.getQuotesToUpdate();

            // get the quote numbers as a list so we can log something meaningful
            List<string> quoteNumbersToUpdate = new List<string>();
            // Quote numbers are collected only for the log line below.
            foreach (BaseQuote quote in quotesToUpdate)
                quoteNumbersToUpdate.Add(quote.getQuoteNumber());

            Debug.writeLine("Found '" + quotesToUpdate.Count.ToString() + "' quotes to update (" + string.Join(", ", quoteNumbersToUpdate.ToArray()) + ")", ErrorLevel.Notice);


            // always update that they are being processed every time before we start processing them
            processor.clearQuoteToUpdate(quotesToUpdate);


            foreach (BaseQuote quote in quotesToUpdate)
            {
                Debug.writeLine("Processing request for quote '" + quote + "'", ErrorLevel.Notice);
                // Each quote gets the filter chosen in requestConfig, which is null for the O4B
                // and CQ packages.
                processor.processQuoteRequest(quote, this.filterPattern);
            }

            string divider = "\n********************************************************************\n";
            // if we process our own purchase orders because our QP doesn't do it!


            if (doProcessOrders())
            {


                // These three steps run in this order, after all quote requests: purchase orders
                // are synced, price updates merged, then line number items updated.
                Debug.writeLine(divider + "Starting syncPurchaseOrders" + divider, ErrorLevel.Audit, ErrorType.Debugging);
                processor.syncPurchaseOrders();

                Debug.writeLine(divider + "Starting mergePriceUpdates" + divider, ErrorLevel.Audit, ErrorType.Debugging);
                processor.mergePriceUpdates();

                Debug.writeLine(divider + "Starting updateLineNumberItems" + divider, ErrorLevel.Audit, ErrorType.Debugging);
                processor.updateLineNumberItems();
            }


            Debug.writeLine("Ending processing for user '" + hash + "'", ErrorLevel.Notice);
        }



    }
}
