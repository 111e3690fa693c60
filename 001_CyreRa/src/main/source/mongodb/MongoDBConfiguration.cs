/*
 * Holds the parsed settings for one MongoDB monitor: the value separator, the run type, the vector
 * column ids and the query configurations. The setters for the two lists append rather than
 * replace. The getters return the live lists, so adding through a returned list changes the
 * configuration itself.
 */
using System;
using System.Collections.Generic;

using MongoDB.Bson.IO;
using MongoDB.Bson;

namespace CyreRa.mongodb
{
    public class MongoDBConfiguration
    {
        int nanValueCount;

        public int getNanValueCount()
        {
            return this.nanValueCount;
        }

        public void setNanValueCount(int nanValueCount)
        {
            this.nanValueCount = nanValueCount;
        }

        /// <summary>
        /// Defaults are an empty query list, the type run_command and a single-space separator; the
        /// executor and data model handle a space separator differently from a comma.
        /// </summary>
        List<MongoDBQueryConfiguration> queryConfig = new List<MongoDBQueryConfiguration>(); // Change 2.0

        string type = MongoDBConstants.RUN_COMMAND;

        string dataSeperator = " ";
        List<String> vecColID = new List<string>(); //Change 1.0

        public string getDataSeperator()
        {
            return dataSeperator;
        }

        public void setDataSeperator(string dataSeperator)
        {
            this.dataSeperator = dataSeperator;
        }

        public List<string> getVecColID()
        {
            return vecColID;
        }
        /// <summary>
        /// Each call appends one entry, so calling it twice leaves two vector column ids and does
        /// not replace the first.
        /// </summary>
        public void setVecColID(string vecColID)
        {
            this.vecColID.Add(vecColID);
        }

        public List<MongoDBQueryConfiguration> getQueryConfig()
        {
            return queryConfig;
        }
        
        /// <summary>
        /// Appends each configuration in call order, which is also the order in which the executor
        /// runs them.
        /// </summary>
        public void setQueryConfig(MongoDBQueryConfiguration queryConfig)
        {
            this.queryConfig.Add(queryConfig);
        }

        public String getType()
        {
            return type;
        }

        public void setType(String type)
        {
            this.type = type;
        }

        public override string ToString()
        {
            return "MongoDBConfiguration [nanValueCount=" + nanValueCount + ", type=" + type + ", dataSeperator="
                    + dataSeperator + ", vecColID=" + vecColID + ", queryConfig=" + queryConfig + "]";
        }

    }
}
