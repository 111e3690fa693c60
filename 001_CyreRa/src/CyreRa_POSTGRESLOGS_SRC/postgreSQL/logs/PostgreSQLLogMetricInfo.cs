/*
 * Holds the settings of one metric read from the configuration: where its value goes, arithmetic
 * factors, conversion and hashing flags, pattern bounds, digest options and decode switches. The
 * parser creates one instance per JSON metric object and calls a setter only for keys that are
 * present, so every other field keeps the default written here. Setters for list fields append an
 * element rather than replace the list. setMaxSize scales its argument when it is called, so
 * KBToBytes must be set first to take effect. PostgreSQLDataModel.printResult reads destID and
 * publishMetric to decide which values reach the output.
 */
using System.Collections.Generic;


namespace CyreRa.postgreSQL.logs
{
	internal class PostgreSQLLogMetricInfo
	{
		/// <summary>
		/// -1 marks an ID that the configuration did not give; columnID has no accessor and appears
		/// only in ToString.
		/// </summary>
		private int columnID = -1, destID = -1;
		/// <summary>
		/// All four stay 0.0 when the configuration leaves them out.
		/// </summary>
		private double addBy, subBy, multiplyBy, divideBy;
		private string convertTo = "";
		/// <summary>
		/// True by default, so a metric is published unless the configuration sets this to false.
		/// </summary>
		private bool publishMetric = true;
		private bool encodeStatus = false;
		private bool convertToHashCode = false;
		private bool convertToMD5 = false;
		/// <summary>
		/// As with destID, -1 means no ID was configured.
		/// </summary>
		private int hashcodeID = -1;
		private int convertToMD5ID = -1;
		private string alternateVal;
		private string graphType = "";
		/// <summary>
		/// This list and derivedMetricID grow by one element per setter call and are returned by
		/// reference.
		/// </summary>
		private List<string> replaceBy = new List<string>();
		private string formula = "";
		private List<int> derivedMetricID = new List<int>();

		private bool fetchData;
		/// <summary>
		/// File Size </summary>
		private int maxSize;
		private string description;
		private string datatype = "";
		private string startPattern = "";
		private string endPattern = "";
		private bool skipStartPattern;
		/// <summary>
		/// Factor used by setMaxSize; changing it later does not rescale a maxSize that is already
		/// stored.
		/// </summary>
		private int KBToBytes = 1000;
		private string prefixAppend = "";
		private bool decode = false;
		private bool convertDigest = false;
		/// <summary>
		/// Replacement text used when the configuration gives no replace pattern.
		/// </summary>
		private string replDigestChar = "?";
		/// <summary>
		/// Filled in the order of the digest list, one entry per setDigestArr call.
		/// </summary>
		private List<string> digestArr = new List<string>();
		private bool htmlDecode = false;

		public virtual bool isSkipStartPattern()
		{
			return skipStartPattern;
		}

		public virtual void setSkipStartPattern(bool skipStartPattern)
		{
			this.skipStartPattern = skipStartPattern;
		}

		public virtual string getPrefixAppend()
		{
			return prefixAppend;
		}

		public virtual void setPrefixAppend(string prefixAppend)
		{
			this.prefixAppend = prefixAppend;
		}

		public virtual string getStartPattern()
		{
			return startPattern;
		}

		public virtual void setStartPattern(string startPattern)
		{
			this.startPattern = startPattern;
		}

		public virtual string getEndPattern()
		{
			return endPattern;
		}

		public virtual void setEndPattern(string endPattern)
		{
			this.endPattern = endPattern;
		}

		public virtual int getDestID()
		{
			return destID;
		}

		/// <summary>
		/// printResult compares this with the data model's positions; when several metrics share a
		/// destination, each one appends the value again.
		/// </summary>
		public virtual void setDestID(int destID)
		{
			this.destID = destID;
		}

		public virtual double getAddBy()
		{
			return addBy;
		}

		public virtual void setAddBy(double addBy)
		{
			this.addBy = addBy;
		}

		public virtual double getSubBy()
		{
			return subBy;
		}

		public virtual void setSubBy(double subBy)
		{
			this.subBy = subBy;
		}

		public virtual double getMultiplyBy()
		{
			return multiplyBy;
		}

		public virtual void setMultiplyBy(double multiplyBy)
		{
			this.multiplyBy = multiplyBy;
		}

		public virtual double getDivideBy()
		{
			return divideBy;
		}

		public virtual void setDivideBy(double divideBy)
		{
			this.divideBy = divideBy;
		}

		public virtual string getConvertTo()
		{
			return convertTo;
		}

		public virtual void setConvertTo(string convertTo)
		{
			this.convertTo = convertTo;
		}

		public virtual bool isPublishMetric()
		{
			return publishMetric;
		}

		public virtual void setPublishMetric(bool publishMetric)
		{
			this.publishMetric = publishMetric;
		}

		public virtual bool isEncodeStatus()
		{
			return encodeStatus;
		}

		public virtual void setEncodeStatus(bool encodeStatus)
		{
			this.encodeStatus = encodeStatus;
		}

		public virtual bool isConvertToHashCode()
		{
			return convertToHashCode;
		}

		public virtual void setConvertToHashCode(bool convertToHashCode)
		{
			this.convertToHashCode = convertToHashCode;
		}

		public virtual bool isConvertToMD5()
		{
			return convertToMD5;
		}

		public virtual void setConvertToMD5(bool convertToMD5)
		{
			this.convertToMD5 = convertToMD5;
		}

		public virtual int getHashcodeID()
		{
			return hashcodeID;
		}

		public virtual void setHashcodeID(int hashcodeID)
		{
			this.hashcodeID = hashcodeID;
		}

		public virtual int getConvertToMD5ID()
		{
			return convertToMD5ID;
		}

		public virtual void setConvertToMD5ID(int convertToMD5ID)
		{
			this.convertToMD5ID = convertToMD5ID;
		}

		public virtual string getAlternateVal()
		{
			return alternateVal;
		}

		public virtual void setAlternateVal(string alternateVal)
		{
			this.alternateVal = alternateVal;
		}

		public virtual string getGraphType()
		{
			return graphType;
		}

		public virtual void setGraphType(string graphType)
		{
			this.graphType = graphType;
		}

		public virtual List<string> getReplaceBy()
		{
			return replaceBy;
		}

		/// <summary>
		/// Appends; a second call adds another entry rather than overwriting the first.
		/// </summary>
		public virtual void setReplaceBy(string replaceBy)
		{
			this.replaceBy.Add(replaceBy);
		}

		public virtual string getFormula()
		{
			return formula;
		}

		public virtual void setFormula(string formula)
		{
			this.formula = formula;
		}

		public virtual List<int> getDerivedMetricID()
		{
			return derivedMetricID;
		}

		/// <summary>
		/// Appends one ID per call.
		/// </summary>
		public virtual void setDerivedMetricID(int derivedMetricID)
		{
			this.derivedMetricID.Add(derivedMetricID);
		}

		public virtual bool isFetchData()
		{
			return fetchData;
		}

		public virtual void setFetchData(bool fetchData)
		{
			this.fetchData = fetchData;
		}

		public virtual int getMaxSize()
		{
			return maxSize;
		}

		/// <summary>
		/// Example: setMaxSize(5) with the default KBToBytes of 1000 stores 5000. The int product
		/// cannot hold the result for inputs above 2147483.
		/// </summary>
		public virtual void setMaxSize(int maxSize)
		{
			this.maxSize = maxSize * KBToBytes;
		}

		public virtual string getDescription()
		{
			return description;
		}

		public virtual void setDescription(string description)
		{
			this.description = description;
		}

		public virtual string getDatatype()
		{
			return datatype;
		}

		public virtual void setDatatype(string datatype)
		{
			this.datatype = datatype;
		}

		public virtual int getKBToBytes()
		{
			return KBToBytes;
		}

		/// <summary>
		/// Must run before setMaxSize to affect the stored size.
		/// </summary>
		public virtual void setKBToBytes(int kBToBytes)
		{
			KBToBytes = kBToBytes;
		}

		public virtual bool isConvertDigest()
		{
			return convertDigest;
		}

		public virtual void setConvertDigest(bool convertDigest)
		{
			this.convertDigest = convertDigest;
		}


		public virtual List<string> getDigestArr()
		{
			return digestArr;
		}

		/// <summary>
		/// Adds a single digest entry per call.
		/// </summary>
		public virtual void setDigestArr(string digest)
		{
			this.digestArr.Add(digest);
		}

		public virtual string getReplDigestChar()
		{
			return replDigestChar;
		}

		public virtual void setReplDigestChar(string replDigestChar)
		{
			this.replDigestChar = replDigestChar;
		}

		/// <summary>
		/// The parser fills this flag and htmlDecode from the JSON text through Convert.ToBoolean;
		/// getDecode and getHtmlDecode read them back.
		/// </summary>
		public virtual void setDecode(bool decode)
		{
			this.decode = decode;
		}

		public virtual bool getDecode()
		{
			return decode;
		}

		public virtual void setHtmlDecode(bool htmlDecode)
		{
			this.htmlDecode = htmlDecode;
		}

		public virtual bool getHtmlDecode()
		{
			return htmlDecode;
		}


		/// <summary>
		/// Dumps every field, columnID included. The list fields print as their type name, because
		/// List&lt;T&gt; does not override ToString.
		/// </summary>
		public override string ToString()
		{
			return "PostgreSQLMetricInfo [columnID =" + columnID + ", destID=" + destID + ", addBy=" + addBy + ", subBy=" + subBy + ", multiplyBy=" + multiplyBy + ", divideBy=" + divideBy + ", convertTo=" + convertTo + ", publishMetric=" + publishMetric + ", encodeStatus=" + encodeStatus + ", convertToHashCode=" + convertToHashCode + ", convertToMD5=" + convertToMD5 + ", hashcodeID=" + hashcodeID + ", convertToMD5ID=" + convertToMD5ID + ", alternateVal=" + alternateVal + ", graphType=" + graphType + ", replaceBy=" + replaceBy + ", formula=" + formula + ", derivedMetricID=" + derivedMetricID + ", fetchData=" + fetchData + ", maxSize=" + maxSize + ", description=" + description + ", datatype=" + datatype + ", startPattern=" + startPattern + ", skipStartPattern=" + skipStartPattern + ", endPattern=" + endPattern + ", KBToBytes=" + KBToBytes + ", prefixAppend=" + prefixAppend + ", decode=" + decode + ", convertDigest=" + convertDigest + ", replDigestChar=" + replDigestChar + ", digestArr=" + digestArr + ", htmlDecode = " + htmlDecode + "]";
		}

	}

}
