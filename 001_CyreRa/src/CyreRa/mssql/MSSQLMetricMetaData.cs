/*
 * Holds the rules for turning one result-set column into one stored metric value: which column to
 * read, which destination slot receives it, its data type, a size cap, text substitutions, a
 * fallback value and whether to URL-encode. The query readers walk a list of these objects for
 * every row, read the column at getColumnID, apply the rules in a fixed order and store the result
 * under getDesinationID. Objects are built with the two ids and then filled through setters, and
 * the list-valued setters append rather than replace.
 */
using System;
using System.Collections.Generic;

namespace CyreRa
{
    public class MSSQLMetricMetaData
    {
        /// <summary>
        /// Multiplier used by setMaxSize, so a size passed in is scaled before it is stored: a size
        /// of 4 becomes a cap of 4000 characters.
        /// </summary>
        private const Int32 KBToBytes = 1000;
        private int desinationID = -1;
        /// <summary>
        /// A value of -1 makes the readers skip the column lookup and store the alternate value
        /// instead.
        /// </summary>
        private int columnID = -1;
        private string formula = null;
        private double divideBy = 1;
        private double multiplyBy = 1;
        private string description = null;
        private string dataType = null;
        private int maxSize = 0;
        private bool publishMetric = true;
        private bool encode = false;
        /// <summary>
        /// The readers URL-decode each entry, split it on ':' and replace the first part with the
        /// second, so "%20:_" turns spaces into underscores.
        /// </summary>
        private List<string> replaceByList = new List<string>();
        /// <summary>
        /// Stored when the column id is -1 or the column is database null, and used when the read
        /// text comes out empty.
        /// </summary>
        private string alternateVal = null;
        private List<string> derivedMetricID = new List<string>();
        private string graphType = null;

        public MSSQLMetricMetaData(int columnID, int desinationID)
        {
            this.columnID = columnID;
            this.desinationID = desinationID;
        }

       public void setGraphType(string graphType)
        {
            this.graphType = graphType;
        }

        public string getGraphType()
        {
            return this.graphType;
        }

        public void setAlternateVal(string alternateVal)
        {
            this.alternateVal = alternateVal;
        }
        public string getAlternateVal()
        {
            return this.alternateVal;
        }

        /// <summary>
        /// Appends, so repeated calls collect several ids, and the getter hands out the live list
        /// rather than a copy.
        /// </summary>
        public void setDerivedMetricID(string derivedMetricID)
        {
            this.derivedMetricID.Add(derivedMetricID);
        }

        public List<string> getDerivedMetricID()
        {
            return this.derivedMetricID;
        }

        public void setEncodeStatus(bool encode)
        {
            this.encode = encode;
        }

        public bool getEncodeStatus()
        {
            return this.encode;
        }

        public void setReplaceBy(string replaceBy)
        {
                replaceByList.Add(replaceBy);
        }

        public List<string> getReplaceBy()
        {
            return this.replaceByList;
        }

        public void setPublishMetric(bool publishMetric)
        {
            this.publishMetric = publishMetric;
        }

        public bool getPublishMetric()
        {
            return this.publishMetric;
        }

        /// <summary>
        /// Scales by KBToBytes, so getMaxSize returns the scaled value; the readers call this again
        /// with the property-level query or plan size, which overwrites any earlier cap.
        /// </summary>
        public void setMaxSize(int maxSize)
        {
            this.maxSize = maxSize * KBToBytes;
        }

        public int getMaxSize()
        {
            return this.maxSize;
        }

        public String getDataType()
        {
            return this.dataType;
        }

        public void setDataType(String dataType)
        {
            this.dataType = dataType;
        }

        public int getDesinationID()
        {
            return this.desinationID;
        }

        public void setDesinationID(int desinationID)
        {
            this.desinationID = desinationID;
        }

        public int getColumnID()
        {
            return this.columnID;
        }

        public void setColumnID(int columnID)
        {
            this.columnID = columnID;
        }

        public String getFormula()
        {
            return this.formula;
        }

        public void setFormula(String formula)
        {
            this.formula = formula;
        }

        public double getDivideBy()
        {
            return this.divideBy;
        }

        public void setDivideBy(double divideBy)
        {
            this.divideBy = divideBy;
        }

        public double getMultiplyBy()
        {
            return this.multiplyBy;
        }

        public void setMultiplyBy(double multiplyBy)
        {
            this.multiplyBy = multiplyBy;
        }

        public String getDescription()
        {
            return this.description;
        }

        public void setDescription(String description)
        {
            this.description = description;
        }

        /// <summary>
        /// A plain method rather than an override of object.ToString, so string concatenation does
        /// not use it; it leaves out the alternate value, the derived ids and the graph type.
        /// </summary>
        public String toString()
        {
            String temp = "MSSQLMetricMetaData [" + "desinationID = " +
                        this.desinationID + ", columnID = " + this.columnID +
                  ", formula = " + this.formula + ", divideBy = " +
                this.divideBy + ", multiplyBy = " + this.multiplyBy +
                  ", description = " + this.description + ", DataType = " + this.dataType +
                  ", maxSize = " + this.maxSize + ", publishMetric = " + this.publishMetric +
                  ", encode = " + this.encode + ", replaceByList Count = " + replaceByList.Count + "]";
            return temp;
        }
    }
}
