/*
 * Holds the settings of one user-defined category, including mode, match key, query or command,
 * vector keys, report names and device filter. It also holds an ordered list of graphs, each with
 * a name, formula, status codes, mode and type. Every field is set and read through plain
 * accessors. Three accessors derive their result: getMonitorType maps a type string to a number,
 * getDeviceFilter splits a stored comma list on each call, and getGraphList returns the live graph
 * list that addGraph appends to.
 */
using System;
using System.Collections.Generic;

namespace CyreRa.monitor
{
	//This class store the complete property of the category given by the user in case of 
	//either Instance mode or Monitor mode. Property like formula, vector key, preixes for the 
	//wbemquery token(@).
	
	public class WindowCategoryProperty
	{
		/// <summary>
		/// Starts as "Monitor" and stays so until setCategoryMode is called.
		/// </summary>
		private string categoryMode = "Monitor";
		private string defaultInstance;
		private string defaultPattern;
		private string replaceToken;
		private string prefix;
		/// <summary>
		/// Defaults to "Name" when no match key is set.
		/// </summary>
		private string matchKey = "Name";
		private string monitorType = "";
		private string winCommand;
		private string wmiQuery;
		private string[] vectorKey;
		private string[] reportName;
		/// <summary>
		/// Unlike the other string fields, monMode starts as an empty string rather than null.
		/// </summary>
		private string monMode = "";
		private string categoryName;
		private string deviceFilter;

        public string getMonMode()
        {
            return monMode;
        }

        public void setMonMode(string monMode)
        {
            this.monMode = monMode;
        }

        public string[] getReportName()
        {
            return reportName;
        }

        public void setReportName(string[] reportName)
        {
            this.reportName = reportName;
        }

        /// <summary>
        /// Stores the array reference itself, so later changes to the caller's array show up here.
        /// </summary>
        public void setVectorKeyInQuery(string[] vectorKey)
        {
            this.vectorKey = vectorKey;
        }

        public string[] getVectorKeyInQuery()
        {
            return vectorKey;
        }

        public void setCategoryMode(string categoryMode)
        {
            this.categoryMode = categoryMode;
        }

        public string getCategoryMode()
        {
            return categoryMode;
        }

        public void setDeviceFilter(string deviceFilter)
        {
            this.deviceFilter = deviceFilter;
        }

        /// <summary>
        /// Splits on each call with no trimming, so "a, b" gives "a" and " b". Returns null when
        /// nothing was set.
        /// </summary>
        public string[] getDeviceFilter()
        {
            if (deviceFilter != null)
            {
                return deviceFilter.Split(',');
            }
            else
                return null;
        }

        public void setMatchKey(string matchKey)
        {
            this.matchKey = matchKey;
        }

        public string getMatchKey()
        {
            return matchKey;
        }

        public void setWmiQuery(string wmiQuery)
        {
            this.wmiQuery = wmiQuery;
        }

        public string getWmiQuery()
        {
            return wmiQuery;
        }

        public void setWinCommand(string winCommand)
        {
            this.winCommand = winCommand;
        }

        public string getWinCommand()
        {
            return winCommand;
        }

        public void setMonitorType(string monitorType)
        {
            this.monitorType = monitorType;
        }

        /// <summary>
        /// Case-sensitive exact match: "vbs" gives 1, "cmd" gives 2 and "query" gives 3. Any other
        /// value, including the default "", gives 0.
        /// </summary>
        public int getMonitorType()
        {
            if (monitorType.Equals("vbs"))
            {
                return 1;
            }
            else if (monitorType.Equals("cmd"))
            {
                return 2;
            }
            else if (monitorType.Equals("query"))
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }

        public string getDefaultInstance()
        {
            return defaultInstance;
        }

        public string getReplaceToken()
        {
            return replaceToken;
        }

        public string getPrefix()
        {
            return prefix;
        }

        public void setPrefix(string prefix)
        {
            this.prefix = prefix;
        }

        public string getDefaultPattern()
        {
            return defaultPattern;
        }

        public void setCategoryName(string categoryName)
        {
            this.categoryName = categoryName;
        }

        public string getCategoryName()
        {
            return categoryName;
        }

        public void setDefaultPattern(string defaultPattern)
        {
            this.defaultPattern = defaultPattern;
        }

        public void setDefaultInstance (string defaultInstance)
        {
            this.defaultInstance = defaultInstance;
        }

        public void setReplaceToken (string replaceToken)
        {
            this.replaceToken = replaceToken;
        }


        //This class is intended to storing the name of the monitor and formula

        private List<GraphProperty> graphList = new List<GraphProperty>();
        /// <summary>
        /// One graph entry; all values stay as given, and nothing is checked or parsed.
        /// </summary>
        public class GraphProperty
        {
	        private string graphName;
	        private string formula;
	        private string[] statusCode;
	        private string mode;
	        private string graphType;

            public string getMode()
            {
                return mode;
            }

            public void setMode(string mode)
            {
                this.mode = mode;
            }

            public string[] getStatusCode()
            {
                return statusCode;
            }

            public void setStatusCode(string[] statusCode)
            {
                this.statusCode = statusCode;
            }

            public string getGraphName()
            {
                return graphName;
            }

            public string getFormula()
            {
                return formula;
            }

            public void setGraphName(string graphName)
            {
                this.graphName = graphName;
            }

            public void setFormula(string formula)
            {
                this.formula = formula;
            }

            public void setGraphType(string type) { graphType = type; }
            public string getGraphType() { return graphType; }

		}//End of GraphProperty

        /// <summary>
        /// Returns the list itself, not a copy; graphs keep the order in which they were added.
        /// </summary>
        public List<GraphProperty> getGraphList()
        {
            return graphList;
        }
        /// <summary>
        /// Always appends a new entry, so adding the same graph name twice gives two entries.
        /// </summary>
        public void addGraph(string graphName, string formula, string[] statusCode, string mode, string type)
        {
            GraphProperty gPrty = new GraphProperty();
            gPrty.setGraphName(graphName);
			gPrty.setFormula(formula);
            gPrty.setStatusCode(statusCode);
            gPrty.setMode(mode);
            gPrty.setGraphType(type);
            graphList.Add(gPrty);
		}
	}//End of WindowCategoryProperty
}
