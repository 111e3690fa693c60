/*
 * Base class for MongoDB monitoring executors. It keeps one MongoClient built from configuration
 * and turns JSON filter specs into BSON queries. It runs find queries and server commands, then
 * reshapes returned values before they are reported: it removes keys, masks fields, hashes, caps
 * size, and appends host data. Call initialize before anything else, because almost every method
 * logs through the logger and debug level it stores, and most also read configProp.
 * createConnection must succeed before any method that touches mongoClient. Across samples,
 * updateSeqIDMap gives each new vector a sequence number, setCurrVecMap supplies the vectors seen
 * now, and getDeleteVectorsFromSample compares the two to emit NaN lines or DELETE_VECTOR records.
 * Failures are logged and turned into null, false or a fallback value rather than rethrown.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using CyreRa.common;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreRa.mongodb
{
    /// <summary>
    /// Abstract base whose subclasses implement setAndExecuteCmd and use the protected helpers
    /// below. Fields set by initialize and the vector maps are shared across calls, so one instance
    /// carries state from sample to sample.
    /// </summary>
    public abstract class MongoDBExecutor
    {
        /// <summary>
        /// Passed as the first argument of every log call so entries can be traced to this class.
        /// </summary>
        private string className = "MongoDBExecutor";

        /// <summary>
        /// Last sequence number handed out; it starts at -1, so the first vector registered by
        /// updateSeqIDMap gets 0. Only updateSeqIDMap changes it, and it never decreases, so
        /// removed vectors do not free their numbers.
        /// </summary>
        private long seqID = -1;
        /// <summary>
        /// Placed between the parts of a vector name in generateVector; initialize overwrites this
        /// default.
        /// </summary>
        protected string vectorSeperater = ">";       

        /// <summary>
        /// Only stored and returned by its accessors here; it stays -1 until setQueryExecuteIndex
        /// is called.
        /// </summary>
        protected int queryExecuteIndex = -1;
        /// <summary>
        /// Maps each known vector string to its sequence number. Entries are added by
        /// updateSeqIDMap and removed by getDeleteVectorsFromSample once a vector has been missing
        /// for too many samples.
        /// </summary>
        private ConcurrentDictionary<string, long> seqnIDMap = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// Counts consecutive samples in which a vector in seqnIDMap was missing from currVecMap.
        /// It is reset to 0 when the vector reappears and dropped when the vector is deleted.
        /// </summary>
        private Dictionary<string, int> occuranceCountVecMap = new Dictionary<string, int>();

        private CmonUtils cmonUtils;

        protected CmonLogger cmonLogger;
        protected MongoDBProperty configProp;
        protected MongoDBConfiguration dbConfig;
        protected MongoClient mongoClient;

        protected int debugLevel;

        /// <summary>
        /// Vectors present in the current sample, keyed by the same strings as seqnIDMap. It is
        /// null until setCurrVecMap is called, and getDeleteVectorsFromSample needs it set.
        /// </summary>
        protected Dictionary<string, MongoDBDataModel> currVecMap = null;
        /// <summary>
        /// Strict output writes BSON-only types such as ObjectId and dates as extended JSON
        /// objects, so ToJson produces text that JObject.Parse accepts.
        /// </summary>
        protected JsonWriterSettings jsonWriterSettings = new JsonWriterSettings { OutputMode = JsonOutputMode.Strict };

        /// <summary>
        /// Implemented by each subclass to build and run its own command; it returns whether that
        /// succeeded.
        /// </summary>
        public abstract Boolean setAndExecuteCmd();

        /// <summary>
        /// Stores the shared dependencies. The separator passed here replaces the default used by
        /// generateVector.
        /// </summary>
        public void initialize(CmonLogger cmonLogger, MongoDBProperty configProp, MongoDBConfiguration dbConfig,
            string vectorSeperater, CmonUtils cmonUtils, int debugLevel)
        {
            this.cmonLogger = cmonLogger;
            this.configProp = configProp;
            this.dbConfig = dbConfig;
            this.vectorSeperater = vectorSeperater;
            this.cmonUtils = cmonUtils;
            this.debugLevel = debugLevel;
        }

        public int getQueryExecuteIndex()
        {
            return queryExecuteIndex;
        }

        public void setQueryExecuteIndex(int queryExecuteIndex)
        {
            this.queryExecuteIndex = queryExecuteIndex;
        }

        /// <summary>
        /// Returns the live map rather than a copy, so callers see later additions and removals and
        /// can change it themselves.
        /// </summary>
        public ConcurrentDictionary<string, long> getSeqIDMap()
        {
            return seqnIDMap;
        }

        /// <summary>
        /// Gives a key the next sequence number only when it is not already present, so repeated
        /// calls keep the first number. For example, keys "a", "b", "a" in turn yield a=0 and b=1.
        /// </summary>
        protected void updateSeqIDMap(string keys)
        {
            long value = -1;
            if (!seqnIDMap.TryGetValue(keys, out value))
            {
                seqID++;
                seqnIDMap.TryAdd(keys, seqID);
            }
        }

        public Dictionary<string, MongoDBDataModel> getCurrVecMap()
        {
            return this.currVecMap;
        }

        public void setCurrVecMap(Dictionary<string, MongoDBDataModel> currVecMap)
        {
            this.currVecMap = currVecMap;
        }

        protected long fmtVersion(string version)
        {
            string methodName = "fmtVersion";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Method Called. Version - " + version);
            }

            try
            {
                StringBuilder versionBuilder = new StringBuilder();
                char[] versionArr = version.ToCharArray();
                int dots = 0;

                for (int i = 0; i < versionArr.Length; i++)
                {
                    if (versionArr[i] == '.')
                    {
                        dots++;
                    }
                    else
                    {
                        versionBuilder.Append(versionArr[i]);
                        // The check runs after the append, so exactly one character of the fourth
                        // segment is kept before the loop stops.
                        if (dots == 3)
                        {
                            break;
                        }
                    }
                }

                return Int64.Parse(versionBuilder.ToString());
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Exception - " + e);
            }

            return -123456789;
        }

        /// <summary>
        /// Empties the dictionary itself and then drops the reference. Any other holder of the same
        /// dictionary, such as the caller that passed it to setCurrVecMap, also sees it emptied.
        /// </summary>
        public void clearCurVecMap()
        {
            string methodName = "clear";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, "Method Called.");
            }

            try
            {
                if (currVecMap != null)
                {
                    currVecMap.Clear();
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in clear map - " + e.Message);
            }
            finally
            {
                // Runs even if Clear throws, so after this call currVecMap is always null until
                // setCurrVecMap is called again.
                currVecMap = null;
            }
        }

        /// <summary>
        /// Reuses the existing client when a database listing succeeds; otherwise it builds a new
        /// client from the host, port and optional credentials in configProp. Any exception
        /// discards the client and returns false, so the next call starts from scratch.
        /// </summary>
        public Boolean createConnection()
        {
            string methodName = "createConnection";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, "Method Called.");
            }

            try
            {
                // ListDatabaseNames makes a round trip to the server. If that throws, control
                // jumps to the catch, which clears mongoClient and returns false.
                if (mongoClient != null && mongoClient.ListDatabaseNames() != null)
                {
                    return true;
                }

                string password = null;
                MongoCredential credentials = null;

                // Credentials are built only when a non-blank password is configured; otherwise
                // the client connects without authentication.
                if (configProp.getPassword() != null && configProp.getPassword().Trim().Length > 0)
                {
                    password = configProp.getPassword();

                    if (configProp.getPasswordEncrypted())
                    {
                        // A password marked as encrypted is decrypted before use; the user name
                        // and auth database are used as configured.
                        password = CmonUtils.decrypt(password);
                    }

                    credentials = MongoCredential.CreateCredential(configProp.getAuthDatabase(),
                        configProp.getUserName(), password);
                }

                // The port is stored as a string. A non-numeric value makes Int32.Parse throw, and
                // the method returns false through the catch.
                MongoServerAddress mongoServer = new MongoServerAddress(configProp.getHost(),
                    Int32.Parse(configProp.getPort()));

                MongoClientSettings mongoClientSettings = new MongoClientSettings();

                if (credentials != null)
                {
                    mongoClientSettings.Credential = credentials;
                }

                mongoClientSettings.Server = mongoServer;
                // True here means the client object was built. Server reachability is only checked
                // by ListDatabaseNames on a later createConnection call.
                mongoClient = new MongoClient(mongoClientSettings);
                return true;
            }
            catch (Exception e)
            {
                closeMongoClient();
                cmonLogger.monitorErrorLog(className, methodName, "Exception in mongo db connection creation = " + e);
                return false;
            }
        }

        /// <summary>
        /// Releasing the client just drops the reference, so the next createConnection builds a new
        /// one.
        /// </summary>
        public void closeMongoClient()
        {
            string methodName = "closeMongoClient";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, "Method Called.");
            }

            try
            {               
                if (mongoClient != null)
                {
                    mongoClient = null;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Caught exception in closing mongo client - " + e);
            }
            finally
            {
                mongoClient = null;
            }
        }

        /// <summary>
        /// Recursively converts a JSON filter spec into a BsonDocument. Nested objects recurse, and
        /// the INTERVAL placeholder becomes a UTC timestamp. Integer text becomes Int64, "true" or
        /// "false" in any case becomes a boolean, and anything else becomes a string. For example,
        /// {"a":"5","b":{"c":"TRUE"}} gives {a: 5L, b: {c: true}}. On any error it returns null.
        /// </summary>
        protected BsonDocument generateFilter(JObject filterObj)
        {
            string methodName = "generateFilter";

            try
            {
                BsonDocument filterQuery = new BsonDocument();

                foreach (var prop in filterObj.Properties().Select(p => p.Name).ToList())
                {
                    // The type is compared exactly, so a JArray falls through to the else branch
                    // and is added as its JSON text.
                    if (filterObj.GetValue(prop).GetType() == typeof(JObject))
                    {
                        filterQuery.Add(prop, generateFilter((JObject)filterObj.GetValue(prop)));
                    }
                    else if (filterObj.GetValue(prop).ToString().Equals(MongoDBConstants.INTERVAL))
                    {
                        // Interval, delay and optional query delay are summed and treated as
                        // milliseconds. For example, 60000 + 5000 + 2000 gives a cut-off 67
                        // seconds before now.
                        var newInterval = (int)(configProp.getInterval() + configProp.getDelayInterval());
                        if (configProp.getQueryDelayInMS() > 0)
                        {
                            newInterval = newInterval + (int)(configProp.getQueryDelayInMS());
                        }
                        DateTime filterInterval = DateTime.Now;
                        filterInterval = filterInterval.AddMilliseconds(-newInterval);
                        // The local time is converted to UTC so the value compares correctly with
                        // UTC dates stored in MongoDB.
                        filterQuery.Add(prop, filterInterval.ToUniversalTime());
                    }
                    else
                    {
                        var mappedValue = filterObj.GetValue(prop);
                        long longValue = 0;

                        // Numbers stored as JSON strings become Int64 as well. Decimals such as
                        // "1.5" fail TryParse and stay strings.
                        if (Int64.TryParse(mappedValue.ToString(), out longValue))
                        {
                            filterQuery.Add(prop, longValue);
                        }
                        else if (mappedValue.ToString().Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                        {
                            filterQuery.Add(prop, true);
                        }
                        else if (mappedValue.ToString().Equals("false", StringComparison.CurrentCultureIgnoreCase))
                        {
                            filterQuery.Add(prop, false);
                        }
                        else
                        {
                            filterQuery.Add(prop, mappedValue.ToString());
                        }
                    }
                }

                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "Filter [ " + filterQuery
                        + " ] for json [ " + filterObj + " ]");
                }

                return filterQuery;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Exception in creating filter - " + e);
            }

            // Null signals failure. executeOnCollection treats a null filter as an empty one, so a
            // failed filter passed straight on matches every document.
            return null;
        }

        /// <summary>
        /// Only the FIND command (compared case-insensitively) is handled, and it loads every
        /// matching document into memory. Any other command, a missing client or any exception
        /// returns null.
        /// </summary>
        protected List<BsonDocument> executeOnCollection(string collectionName, string cmd, BsonDocument filter, string db)
        {
            string methodName = "executeOnCollection";
            if (debugLevel >= CmonLogger.INFO)
            {
                cmonLogger.monitorInfoLog(className, methodName, "CollectionName - " + collectionName + ", cmd - " + cmd +
                    ", filter - " + filter + ", database - " + db);
            }

            try
            {
                // If mongoClient is null this throws, and the method returns null through the
                // catch.
                var databaseObj = mongoClient.GetDatabase(db);
                if (cmd.Equals(MongoDBConstants.FIND, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (filter != null)
                    {                        
                        return databaseObj.GetCollection<BsonDocument>(collectionName).Find(filter).ToList();
                    }
                    else
                    {
                        return databaseObj.GetCollection<BsonDocument>(collectionName).Find(new BsonDocument()).ToList();
                    }
                }
            }
            catch(Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Exception in executing cmd " + cmd + " for filter [ "
                    + filter + " ] " + e);
            }
            return null;
        }


        /// <summary>
        /// Removes the named fields from a BsonDocument or JObject in place and returns the same
        /// object, so the caller's object is changed too. Any other type, including derived types,
        /// is returned untouched, and a null or empty key array returns the input unchanged.
        /// </summary>
        protected object excludeKey(object dbObj, string[] key)
        {
            string methodName = "excludeKey";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(className, methodName, "dbObj - " + dbObj);
            }

            try
            {
                if (key == null || key.Length == 0)
                {
                    return dbObj;
                }

                if (dbObj.GetType() == typeof(BsonDocument))
                {
                    var dbObject = (BsonDocument)dbObj;

                    for (int i = 0; i < key.Length; i++)
                    {
                        dbObject.Remove(key[i]);
                    }
                    dbObj = dbObject;
                }
                else if (dbObj.GetType() == typeof(JObject))
                {
                    var dbObject = (JObject)dbObj;

                    for (int i = 0; i < key.Length; i++)
                    {
                        dbObject.Remove(key[i]);
                    }
                    dbObj = dbObject;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in remove keys from object - " + e);
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return dbObj - " + dbObj);
            }

            return dbObj;
        }

        /// <summary>
        /// For each listed key, removes the field and adds it back with the pattern string. The
        /// field therefore ends up holding the pattern even if it was absent, and it moves to the
        /// end of the document. For example, {a:1,b:2} with keys [a] and pattern "***" becomes
        /// {b:2,a:"***"}. The change is made in place, and types other than exact BsonDocument or
        /// JObject are returned unchanged.
        /// </summary>
        protected object replacePattern(object dbObj, string[] replacePatternArr, string pattern)
        {
            string methodName = "replacePattern";

            if (replacePatternArr == null || replacePatternArr.Length == 0)
            {
                return dbObj;
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "dbObj - " + dbObj + ", replacePatternArr Len - "
                    + replacePatternArr.Length + ", pattern - " + pattern);
            }

            try
            {
                if (dbObj.GetType() == typeof(BsonDocument))
                {
                    var dbObject = (BsonDocument)dbObj;

                    for (int i = 0; i < replacePatternArr.Length; i++)
                    {
                        // Each key has its own try, so one failing key is logged and the rest are
                        // still replaced.
                        try
                        {
                            dbObject.Remove(replacePatternArr[i]);
                            dbObject.Add(replacePatternArr[i], pattern);
                        }
                        catch (Exception ex)
                        {
                            cmonLogger.monitorErrorLog(className, methodName,
                                "Error in replacing pattern (BasicDBObject). Key - " + replacePatternArr[i] + " with pattern - " + pattern);
                        }
                    }
                    dbObj = dbObject;
                }
                else if (dbObj.GetType() == typeof(JObject))
                {
                    var dbObject = (JObject)dbObj;

                    for (int i = 0; i < replacePatternArr.Length; i++)
                    {
                        try
                        {
                            dbObject.Remove(replacePatternArr[i]);
                            dbObject.Add(replacePatternArr[i], pattern);
                        }
                        catch (Exception ex)
                        {
                            cmonLogger.monitorErrorLog(className, methodName,
                                "Error in replacing pattern (JSONObject). Key - " + replacePatternArr[i] + " with pattern - " + pattern);
                        }
                    }
                    dbObj = dbObject;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in remove keys from object - " + e);
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return dbObj - " + dbObj);
            }

            return dbObj;
        }

        /// <summary>
        /// When MD5 conversion is enabled, the data is optionally decoded, passed through the
        /// character replacements, and hashed as UTF-8 bytes. The result is a 32-character
        /// uppercase hex string. If conversion is off the data is returned as is, and on an
        /// exception the partly transformed data is returned.
        /// </summary>
        protected String createMD5Id(String data, MongoDBMetricInfo metricInfo)
        {
            string methodName = "createMD5Id";
            if (!metricInfo.isConvertToMD5())
            {
                return data;
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "data - " + data + ", metricInfo - " + metricInfo.ToString());
            }

            try
            {
                // decode skips its work when its flag is true, so passing the negation makes
                // decoding happen exactly when isDecode() is true.
                data = decode(data, metricInfo.getAlgorithm(), !metricInfo.isDecode());
                data = replaceCharacters(data, metricInfo.getReplaceBy());

                MD5CryptoServiceProvider md5Hash = new MD5CryptoServiceProvider();
                byte[] hashMd5 = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(data));
                
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hashMd5.Length; i++)
                {
                    builder.Append(hashMd5[i].ToString("x2")); //x2 = Return the string as a lowercase hexadecimal string.
                }
                // Each byte gives two lowercase hex digits; ToUpper turns the 16-byte hash into 32
                // uppercase characters.
                data = builder.ToString().ToUpper();
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in MD5 Id. " + e);
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return data md5 id - " + data);
            }

            return data;
        }

        /// <summary>
        /// Acts only when status is true. The UTF_8 algorithm name selects URL encoding, BASE64
        /// selects base64 of the UTF-8 bytes, and any other name returns the data unchanged. The
        /// sense of status is the opposite of decode's.
        /// </summary>
        protected String encode(String data, String algo, Boolean status)
        {
            string methodName = "encode";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "data - " + data + ", algo - " + algo + ", status - " + status);
            }

            try
            {
                if (!status)
                {
                    return data;
                }

                if (algo.Equals(MongoDBConstants.UTF_8, StringComparison.CurrentCultureIgnoreCase))
                {                    
                    return HttpUtility.UrlEncode(data);
                }
                if (algo.Equals(MongoDBConstants.BASE64, StringComparison.CurrentCultureIgnoreCase))
                {
                    return Convert.ToBase64String(Encoding.UTF8.GetBytes(data.ToString()));
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in encoding using algo - " + algo + ", Encode status - " + status);
            }
            
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return data - " + data);
            }
            return data;
        }

        /// <summary>
        /// Acts only when status is false, the reverse of encode. The UTF_8 name selects URL
        /// decoding and BASE64 selects base64 decoding to UTF-8 text. Invalid base64 or a null
        /// algorithm is logged, and the original data is returned.
        /// </summary>
        protected String decode(String data, String algo, Boolean status)
        {
            string methodName = "decode";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "data - " + data + ", algo - " + algo + ", status - " + status);
            }

            try
            {
                if (status)
                {
                    return data;
                }

                if (algo.Equals(MongoDBConstants.UTF_8, StringComparison.CurrentCultureIgnoreCase))
                {
                    return HttpUtility.UrlDecode(data);
                }
                if (algo.Equals(MongoDBConstants.BASE64, StringComparison.CurrentCultureIgnoreCase))
                {
                    byte[] bytesArr = Convert.FromBase64String(data);
                    return Encoding.UTF8.GetString(bytesArr);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in encoding using algo - " + algo + ", Decode status - " + status);
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return data - " + data);
            }
            return data;
        }

        /// <summary>
        /// Limits the string form of data to maxSize multiplied by MongoDBConstants.KB_TO_BYTES
        /// characters; string length is compared, not encoded byte count. A maxSize of zero or less
        /// disables the limit. An oversized JObject is replaced by "-" so no partial JSON is
        /// emitted, and other oversized values are cut to the limit with "...PartialData" appended.
        /// </summary>
        protected String checkMaxSize(object data, int maxSize)
        {
            string methodName = "checkMaxSize";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "data - " + data + ", maxSize - " + maxSize);
            }

            try
            {
                if (maxSize <= 0)
                {
                    return data.ToString();
                }

                if (data.ToString().Length <= (maxSize * MongoDBConstants.KB_TO_BYTES))
                {
                    return data.ToString();
                }

                if (data.GetType() == typeof(JObject))
                {
                    return "-";
                }

                return data.ToString().Substring(0, (maxSize * MongoDBConstants.KB_TO_BYTES)) + "...PartialData";                
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in checking maxSize.");
            }

            return data.ToString();
        }

        /// <summary>
        /// Appends ":" plus the configured port, server or tier when appendData names one of those,
        /// compared case-insensitively. For example, data "db1" with appendData matching PORT and
        /// port "27017" gives "db1:27017". Null or empty appendData returns the data unchanged.
        /// </summary>
        protected String checkAndAppend(String data, String appendData)
        {
            string methodName = "checkAndAppend";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "data - " + data + ", appendData - " + appendData);
            }

            try
            {
                if (appendData == null || appendData.Length <= 0 || appendData.Trim().Equals(" "))
                {
                    return data;
                }

                if (appendData.Equals(MongoDBConstants.PORT, StringComparison.CurrentCultureIgnoreCase))
                {
                    data = data + ":" + configProp.getPort();
                }

                if (appendData.Equals(MongoDBConstants.SERVER, StringComparison.CurrentCultureIgnoreCase))
                {
                    data = data + ":" + configProp.getServer();
                }

                if (appendData.Equals(MongoDBConstants.TIER, StringComparison.CurrentCultureIgnoreCase))
                {
                    data = data + ":" + configProp.getTier();
                }                
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in appending data for " + appendData);
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return data - " + data);
            }

            return data;
        }

        /// <summary>
        /// With no key, the whole document is returned. Otherwise the value under the key is cast
        /// to a BsonDocument and converted to a JObject through strict JSON.
        /// </summary>
        protected Object fetchKeyData(BsonDocument dbObj, String key)
        {
            string methodName = "fetchKeyData";
            Object dataObj = new Object();

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "dbObj - " + dbObj + ", Key - " + key);
            }

            try
            {
                if (key == null || key.Length <= 0 || key.Trim().Equals(" "))
                {
                    return dbObj;
                }

                // If the lookup or the cast to BsonDocument fails, the exception is caught. The
                // method then returns the empty Object created above, so callers get a non-null
                // placeholder instead of null.
                var newDBObj = (BsonDocument)dbObj.GetValue(key, StringComparison.CurrentCultureIgnoreCase);                

                dataObj = JObject.Parse(newDBObj.ToJson(jsonWriterSettings));

                if (debugLevel >= CmonLogger.DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "Return data - " + dbObj.GetValue(key, StringComparison.CurrentCultureIgnoreCase));
                }
            }
            catch (Exception e)
            {
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorErrorLog(className, methodName, "Error in fetching data for key - " + key + ",  Exceptiom - " + e.Message);
                }
            }

            return dataObj;
        }

        /// <summary>
        /// Applies every old-to-new replacement in dictionary enumeration order, each on the output
        /// of the previous one, so later rules also see text that earlier rules produced. For
        /// example, with "/" to "_" and then "_" to "-", "a/b" becomes "a-b".
        /// </summary>
        protected string replaceCharacters(string data, Dictionary<string, string> replaceBy)
        {
            string methodName = "replaceCharacters";
            if (replaceBy == null || replaceBy.Count() <= 0)
            {
                return data;
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "data - " + data + ", replaceBy - " + replaceBy);
            }

            foreach (String key in replaceBy.Keys)
            {
                try
                {
                    String value = "";
                    // If Replace throws, for example on an empty old value, that single rule is
                    // logged and skipped and the others still apply.
                    replaceBy.TryGetValue(key, out value);
                    data = data.Replace(key, value);
                }
                catch (Exception e)
                {
                    cmonLogger.monitorErrorLog(className, methodName, "Error in replacing. Old Character [" + key + "] with new Character. " + e);
                }
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Return data - " + data);
            }

            return data;
        }

        /// <summary>
        /// Passes each database name on the server to configProp.setDatabaseArr one at a time.
        /// Unlike fetchListOfCollection, nothing is cleared beforehand. It returns false if listing
        /// fails, possibly after some names were already added.
        /// </summary>
        protected Boolean fetchListOfDatabases()
        {
            string methodName = "fetchListOfDatabases";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Method Called.");
            }

            try
            {
                IEnumerable<String> dbList = mongoClient.ListDatabaseNames().ToList();
                foreach(String dbName in dbList)
                {
                    configProp.setDatabaseArr(dbName);
                }                
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in fetching database list. " + e);
                return false;
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Database List - " + configProp.getDatabaseArr());
            }
            return true;
        }

        /// <summary>
        /// Clears the configured collection list and refills it with the collections of the given
        /// database. On failure it returns false, and the list may be left empty or partly filled.
        /// </summary>
        protected Boolean fetchListOfCollection(string databaseName)
        {
            string methodName = "fetchListOfCollection";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorInfoLog(className, methodName, "Method Called.");
            }

            try
            {
                configProp.clearCollectionList();
                IEnumerable<String> collectionList = mongoClient.GetDatabase(databaseName).ListCollectionNames().ToList();

                foreach(String collection in collectionList)
                {
                    configProp.setCollectionList(collection);
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in fetching collection list. " + e);
                return false;
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Collection List - " + configProp.getCollectionList());
            }

            return true;
        }

        /// <summary>
        /// Runs a command document on the given database and returns the reply as a JObject, or
        /// null if the command or the conversion throws.
        /// </summary>
        protected JObject runCommand(BsonDocument cmd, IMongoDatabase database)
        {
            string methodName = "runCommand";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "cmd - " + cmd + ", database - " + database.DatabaseNamespace);
            }

            try
            {              
                var dbDetails = database.RunCommand<BsonDocument>(cmd);                
                return JObject.Parse(dbDetails.ToJson(jsonWriterSettings));  
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in executing command [ " + cmd + "] on database [" + database.DatabaseNamespace + "] - " + e);
                return null;
            }
        }

        /// <summary>
        /// Runs the command against the auth database and reads each metric's JSON path from the
        /// reply. Non-blank values get append and replacement rules applied. SERVERNAME
        /// descriptions set the server name and VERSION descriptions set the numeric version via
        /// fmtVersion; other descriptions are ignored here. It returns false when the command
        /// yields nothing or any step throws.
        /// </summary>
        protected Boolean fetchDBDetails(BsonDocument cmd, List<MongoDBMetricInfo> metricInfoArr)
        {
            string methodName = "fetchDBDetails";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "cmd - " + cmd + ", metricInfo Size - " + metricInfoArr.Count());
            }

            try
            {
                var database = mongoClient.GetDatabase(configProp.getAuthDatabase());
                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "database - " + database.DatabaseNamespace);
                }

                var dbDetail = runCommand(cmd, database);

                if (debugLevel >= CmonLogger.DEEP_DEBUG)
                {
                    cmonLogger.monitorDebugLog(className, methodName, "dbDetail - " + dbDetail);
                }

                if (dbDetail == null)
                {
                    return false;
                }

                foreach (MongoDBMetricInfo metricInfo in metricInfoArr)
                {
                    if (debugLevel >= CmonLogger.DEEP_DEBUG)
                    {
                        cmonLogger.monitorDebugLog(className, methodName, ", Key - " + metricInfo.getKey()
                            + ", Destination id - " + metricInfo.getDestinationId());
                    }

                    if (metricInfo.getKey() != null)
                    {
                        // SelectToken gives null for a path that is absent, and the
                        // null-conditional keeps that null instead of calling ToString on it.
                        var dataObj = fetchDataFromJson(dbDetail, metricInfo.getKey(), metricInfo)?.ToString();

                        if (debugLevel >= CmonLogger.DEBUG)
                        {
                            cmonLogger.monitorDebugLog(className, methodName, "metricInfo - " + metricInfo);
                        }

                        if (dataObj != null && dataObj.Trim().Length > 0)
                        {
                            dataObj = checkAndAppend(dataObj, metricInfo.getAppend());
                            dataObj = replaceCharacters(dataObj, metricInfo.getReplaceBy());                           

                            // A metric with a null description throws here, which ends the loop
                            // and makes the method return false.
                            if (metricInfo.getDesc().Equals(MongoDBConstants.SERVERNAME, StringComparison.CurrentCultureIgnoreCase))
                            {
                                configProp.setServerName(dataObj);
                            }
                            else if (metricInfo.getDesc().Equals(MongoDBConstants.VERSION, StringComparison.CurrentCultureIgnoreCase))
                            {
                                // The value has already passed through checkAndAppend and
                                // replaceCharacters, so any appended ":" text reaches fmtVersion
                                // as well.
                                configProp.setVersion(fmtVersion(dataObj));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in executing command [ " + cmd + "] - " + e);
                return false;
            }

            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Server - " + configProp.getServerName() + ", Version - " + configProp.getVersion());
            }
            return true;
        }

        /// <summary>
        /// Treats key as a Json.NET path, so "a.b" selects a nested field. It returns the matching
        /// JToken, or null when nothing matches. An invalid path, or a path matching several
        /// tokens, throws inside SelectToken and is turned into null.
        /// </summary>
        protected Object fetchDataFromJson(JObject response, String key, MongoDBMetricInfo metricInfo)
        {
            string methodName = "fetchDataFromJson";
            if (debugLevel > CmonLogger.DEEP_DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "Response - " + response + ", Key - " + key);
            }

            try
            {
                return response.SelectToken(key);
            }
            catch (Exception e)
            {
                if (debugLevel >= CmonLogger.INFO)
                {
                    cmonLogger.monitorErrorLog(className, methodName, "Exception in fetching data for key - " + key);
                }
            }
            return null;
        }

        /// <summary>
        /// Joins one part per entry of colIdList with the separator. The collection, database, tier
        /// and server placeholders resolve to configured values, and any other entry is parsed as
        /// an integer index into the data model. For example, with separator "&gt;", tier "T1" and
        /// data index 0 holding "db1", the list [TIER, "0"] gives "T1&gt;db1". A null or empty
        /// list, or an entry that is not a placeholder or integer, returns "".
        /// </summary>
        protected String generateVector(List<String> colIdList, MongoDBDataModel dataModel)
        {
            string methodName = "generateVector";

            try
            {
                StringBuilder vecBld = new StringBuilder();

                if (colIdList != null && colIdList.Count() > 0)
                {
                    foreach (String i in colIdList)
                    {
                        if (i.Equals(MongoDBConstants.DOLLAR_COLLECTION))
                        {
                            vecBld.Append(configProp.getVecCollectionName());
                        }
                        else if (i.Equals(MongoDBConstants.DOLLAR_DATABASE))
                        {
                            vecBld.Append(configProp.getVecDBName());
                        }
                        else if (i.Equals(MongoDBConstants.TIER))
                        {
                            vecBld.Append(configProp.getTier());
                        }
                        else if (i.Equals(MongoDBConstants.SERVER))
                        {
                            vecBld.Append(configProp.getServer());
                        }
                        else
                        {
                            vecBld.Append(dataModel.getDataByIndex(Int32.Parse(i)));
                        }
                        vecBld.Append(vectorSeperater);
                    }

                    var vecStr = vecBld.ToString();
                    // Only the final separator is cut, so separators inside the values themselves
                    // are kept.
                    return vecStr.Substring(0, vecStr.LastIndexOf(vectorSeperater));
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Error in creating vector - " + e);
            }
            return "";
        }

        /// <summary>
        /// Translates a key through the metric's mapping table. The key comes back unchanged when
        /// there is no metric, no key or an empty table. A key missing from a non-empty table
        /// yields null, because TryGetValue sets its out value to null on a miss.
        /// </summary>
        protected Object mapKeyToValue(String key, MongoDBMetricInfo metricInfo)
        {
            String methodName = "";
            try
            {
                if (metricInfo == null || key == null || metricInfo.getMappingMap().Count() <= 0)
                {
                    return key;
                }

                String tmpKey = "";
                metricInfo.getMappingMap().TryGetValue(key, out tmpKey);
                return tmpKey;
            }
            catch (Exception e)
            {
                cmonLogger.monitorErrorLog(className, methodName, "Exception in mapping - " + e);
                return key;
            }
        }

        /// <summary>
        /// Compares known vectors with the current sample. A vector still present has its missing
        /// count reset. A missing vector has its count raised, and the count read before that raise
        /// is checked against getMaxVecPersistsCount. Below the limit, a NaN line is emitted when
        /// there are metrics; at the limit, the vector is queued in one DELETE_VECTOR record and
        /// forgotten. For example, with a limit of 2, a vector gets NaN lines on its first two
        /// missing samples and is deleted on the third. The result is null when there is nothing to
        /// report or on error.
        /// </summary>
        public List<string> getDeleteVectorsFromSample(bool isInbound, string monId)
        {
            String methodName = "getDeleteVectorsFromSample";
            if (debugLevel >= CmonLogger.DEBUG)
            {
                cmonLogger.monitorDebugLog(className, methodName, "vecSeqIdMap = " + seqnIDMap.Count
                    + ", currentVectorList = " + currVecMap.Count + ", numOfMetrics = " + dbConfig.getNanValueCount());
            }

            try
            {
                List<String> deleteVecList = new List<string>();
                StringBuilder deleteBld = new StringBuilder();
                int numOfMetrics = dbConfig.getNanValueCount();

                // ConcurrentDictionary.Keys returns a copy of the keys, so TryRemove inside the
                // loop does not disturb the iteration.
                foreach (String vectorString in seqnIDMap.Keys)
                {                    
                    MongoDBDataModel vectorObj;
                    long sequenceID = 0;
                    seqnIDMap.TryGetValue(vectorString, out sequenceID);

                    int vectorPreset = 0;
                    if (!currVecMap.TryGetValue(vectorString, out vectorObj))
                    {
                        // On the first absence the stored count becomes 1, but vectorPreset stays
                        // 0 for the check below. That is why a limit of 0 deletes a vector on its
                        // first missing sample.
                        if (!occuranceCountVecMap.TryGetValue(vectorString, out vectorPreset))
                        {
                            occuranceCountVecMap.Add(vectorString, 1);
                        }
                        else
                        {
                            occuranceCountVecMap[vectorString] = vectorPreset + 1;
                        }

                        if (vectorPreset >= configProp.getMaxVecPersistsCount())
                        {  // Vector is not present for some time or instance restarted
                            deleteBld.Append(sequenceID).Append(":").Append(vectorString).Append(" ");
                            seqnIDMap.TryRemove(vectorString, out sequenceID);
                            occuranceCountVecMap.Remove(vectorString);
                        }
                        else if (numOfMetrics > 0)
                        {
                            // Each line is the sequence number, "|", and one NaN per metric,
                            // keeping the vector's slot filled while it is missing.
                            deleteVecList.Add(sequenceID + "|" + printNanResult(numOfMetrics));
                        }
                    }
                    else if (occuranceCountVecMap.TryGetValue(vectorString, out vectorPreset))
                    {
                        occuranceCountVecMap[vectorString] = 0; // reset to zero
                    }
                }

                if (deleteBld.Length > 0)
                {
                    if (debugLevel >= CmonLogger.INFO)
                    {
                        cmonLogger.monitorDebugLog(className, methodName, "DELETE_VECTOR = " + deleteBld);
                    }

                    // Outbound output is prefixed with the monitor id and ":"; inbound output
                    // carries only the DELETE_VECTOR tag. Either way the record lists "seq:vector"
                    // pairs separated by spaces.
                    if (!isInbound)
                    {
                        deleteVecList.Add(monId + ":DELETE_VECTOR|" + deleteBld + "\n");                        
                    }
                    else
                    {
                        deleteVecList.Add("DELETE_VECTOR|" + deleteBld + "\n");
                    }
                }

                if (deleteVecList.Count > 0)
                {
                    return deleteVecList;
                }
            }
            catch (Exception e)
            {
                cmonLogger.monitorStackTraceLog(className, methodName, "Exception in generating Delete Vector.", e);
            }
            return null;
        }

        /// <summary>
        /// Builds numOfMetrics NaN values, each followed by a space, and ends the line with a
        /// newline. For example, 2 gives two NaN values and then "\n", and 0 gives just "\n".
        /// </summary>
        public StringBuilder printNanResult(int numOfMetrics)
        {
            StringBuilder resultBld = new StringBuilder();
            for (int i = 0; i < numOfMetrics; ++i)
            {
                resultBld.Append(Double.NaN).Append(" ");
            }
            return resultBld.Append("\n");
        }
    }
}
