/**
 * Description: This class holds the database version information
 */

using System;
using System.Collections.Generic;

namespace CyreRa {
    public class DBVersionInfo {

        private String minVer = "0", maxVer = "0", query = null;
        private String replaceBy = "";
        private List<String> multipleQueries = new List<String>();
        private Boolean executeOnce, executeEveryTime;
        private String firstTimeQuery;
        private Boolean databaseQuery;


        /// <summary>
        /// this method gets the multple string list
        /// </summary> 
        public List<String> getMultpleQueryList() {
            return multipleQueries;
        }

        /// <summary>
        /// this method adds a query to the multple string list
        /// </summary> 
        public void setMultpleQueryList(String multipleQueries) {
            this.multipleQueries.Add(multipleQueries);
        }

        /// <summary>
        /// this method gets the execute Every Time
        /// </summary>
        /// <returns>bool</returns>
        public bool getExecuteEveryTime() {
            return executeEveryTime;
        }


        /// <summary>
        /// this method sets the execute Every Time
        /// </summary>
        /// <returns>void</returns>
        public void setExecuteEveryTime(bool executeEveryTime) {
            this.executeEveryTime = executeEveryTime;
        }

        /// <summary>
        /// this Method gets the ReplaceBy
        /// </summary>
        /// <returns>string</returns>
        public String getReplaceBy() {
            return replaceBy;
        }


        /// <summary>
        /// this Method Sets the ReplaceBy
        /// </summary>
        /// <param name="replaceBy">ReplaceBy string</param>
        public void setReplaceBy(String replaceBy) {
            this.replaceBy = replaceBy;
        }

        /// <summary>
        /// this Method Gets the ExecuteOnce
        /// </summary>
        /// <returns>bool</returns>
        public bool getExecuteOnce() {
            return executeOnce;
        }


        /// <summary>
        /// this Method Sets the ExecuteOnce
        /// </summary>
        /// <param name="executeOnce">executeOnce bool</param>
        public void setExecuteOnce(Boolean executeOnce) {
            this.executeOnce = executeOnce;
        }

        /// <summary>
        /// this Method Gets the MinVer
        /// </summary>
        /// <returns>String</returns>
        public String getMinVer() {
            return minVer;
        }


        /// <summary>
        /// this Method Sets the MinVer
        /// </summary>
        /// <param name="minVer">minVer String</param>
        public void setMinVer(String minVer) {
            this.minVer = minVer;
        }

        /// <summary>
        /// this Method Gets the maxVer 
        /// </summary>
        /// <returns>string</returns>
        public String getMaxVer() {
            return maxVer;
        }


        /// <summary>
        /// this Method Sets the maxVer 
        /// </summary>
        /// <param name="maxVer">maxVer String</param>

        public void setMaxVer(String maxVer) {
            this.maxVer = maxVer;
        }


        /// <summary>
        /// this Method Gets the Query
        /// </summary>
        /// <returns>string</returns>
        public String getQuery() {
            return query;
        }


        /// <summary>
        /// this Method Sets the Query
        /// </summary>
        /// <param name="query">Query string</param>

        public void setQuery(String query) {
            this.query = query;
        }

        /// <summary>
        /// this Method Gets the FirstTimeQuery
        /// </summary>
        /// <returns>string</returns>
        public String getFirstTimeQuery() {
            return firstTimeQuery;
        }


        /// <summary>
        /// this Method Sets the FirstTimeQuery
        /// </summary>
        /// <param name="firstTimeQuery">FirstTimeQuery string</param>

        public void setFirstTimeQuery(String firstTimeQuery) {
            this.firstTimeQuery = firstTimeQuery;
        }


        /// <summary>
        /// this Method Gets the Database Query
        /// </summary>
        /// <returns>boolean</returns>

        public Boolean isDatabaseQuery() {
            return databaseQuery;
        }


        /// <summary>
        /// this Method Sets the Database Query
        /// </summary>
        /// <param name="databaseQuery">DatabaseQuery boolean</param>

        public void setDatabaseQuery(Boolean databaseQuery) {
            this.databaseQuery = databaseQuery;
        }

        /// <summary>
        /// this Method to string
        /// </summary>
        /// <returns>string</returns>

        public override String ToString() {
            return "DBVersionInfo [minVer=" + minVer + ", maxVer=" + maxVer + ", query=" + query + ", replaceBy=" + replaceBy + ", executeOnce=" + executeOnce + ", executeEveryTime=" + executeEveryTime + ", firstTimeQuery=" + firstTimeQuery + ", databaseQuery=" + databaseQuery + "]";
        }

    }
}
