/*
 * Holds the settings that describe how one database column maps to a metric: the column and
 * destination ids, four arithmetic factors, type and size limits, encoding and hashing flags,
 * replacement and digest lists, skip values and a key-to-value mapping. The class only stores
 * these settings and shows them through ToString; nothing in it applies them to data. Scalar
 * setters overwrite their field. The list and dictionary setters add one entry per call, so a
 * caller builds them up by calling the setter once for each value. Getters return the live
 * collections, not copies, and no setter validates its input.
 */
using System.Collections.Generic;
namespace CyreRa
{
	public class DBMetricInfo
	{
		/// <summary>
		/// The -1 initializers never survive construction, because the only constructor overwrites
		/// both ids with its arguments.
		/// </summary>
		private int destID = -1;
		private int columnID = -1;
		/// <summary>
		/// divideBy and multiplyBy start at 1, and addBy and subtractBy start at 0, so an unset
		/// factor is the neutral value for its operation.
		/// </summary>
		private double divideBy = 1;
		private double multiplyBy = 1;
		private double addBy;
		private double subtractBy;
		/// <summary>
		/// description, alternateVal, graphType and formula start as null, while dataType,
		/// convertTo, prefixAppend, colKey and mergType start as empty strings, so readers of the
		/// first group must allow for null.
		/// </summary>
		private string description;
		private string dataType = "";
		private int maxSize;
		private string convertTo = "";
		private bool publishMetric = true;
		private bool encode;
		private bool convertToHashCode;
		private bool convertToMD5;
		/// <summary>
		/// convertToMD5Id and hashCodeIndex start at -1 until their setters are called.
		/// </summary>
		private int convertToMD5Id = -1;
		private int hashCodeIndex = -1;
		private string alternateVal;
		private string graphType;
		private List<string> replaceBy = new List<string>();
		private string formula = null;
		private List<int> derivedMetricID = new List<int>();
		private string prefixAppend = "";
		private string colKey = "";
		private bool convertDigest;
		/// <summary>
		/// The digest replacement character defaults to "?" when setReplDigestChar is never called.
		/// </summary>
		private string replDigestChar = "?";
		private List<string> digestArr = new List<string>();
		private List<string> skipVal = new List<string>();
		/// <summary>
		/// Factor used only by setMaxSize; it uses 1000 rather than 1024.
		/// </summary>
		private const int KBToBytes = 1000;
		private bool decode;
		private bool htmlDecode;
		private string mergType = "";
		private Dictionary<string, string> mappingMap = new Dictionary<string, string>();


		public DBMetricInfo(int columnID, int destID)
		{
			this.columnID = columnID;
			this.destID = destID;
		}


		public string getMergType()
		{
			return mergType;
		}

		public void setMergType(string mergType)
		{
			this.mergType = mergType;
		}


		/// <summary>
		/// Returns the instance's own list, so a caller that changes it changes this object's skip
		/// values.
		/// </summary>
		public List<string> getSkipVal()
		{
			return skipVal;
		}

		/// <summary>
		/// Appends rather than replaces. Calling it twice with the same string stores that value
		/// twice.
		/// </summary>
		public void setSkipVal(string skipVal)
		{
			this.skipVal.Add(skipVal);
		}


		public bool isConvertToMD5()
		{
			return convertToMD5;
		}

		public void setConvertToMD5(bool convertToMD5)
		{
			this.convertToMD5 = convertToMD5;
		}

		public int getConvertToMD5Id()
		{
			return convertToMD5Id;
		}

		public void setConvertToMD5Id(int convertToMD5Id)
		{
			this.convertToMD5Id = convertToMD5Id;
		}

		public int getDestID()
		{
			return destID;
		}

		public void setDestID(int destID)
		{
			this.destID = destID;
		}

		public int getColumnID()
		{
			return columnID;
		}

		public void setColumnID(int columnID)
		{
			this.columnID = columnID;
		}

		public double getDivideBy()
		{
			return divideBy;
		}


		public void setDivideBy(double divideBy)
		{
			this.divideBy = divideBy;
		}

		public double getMultiplyBy()
		{
			return multiplyBy;
		}

		public void setMultiplyBy(double multiplyBy)
		{
			this.multiplyBy = multiplyBy;
		}

		public double getAddBy()
		{
			return addBy;
		}

		public void setAddBy(double addBy)
		{
			this.addBy = addBy;
		}

		public double getSubtractBy()
		{
			return subtractBy;
		}

		public void setSubtractBy(double subtractBy)
		{
			this.subtractBy = subtractBy;
		}

		public string getDescription()
		{
			return description;
		}

		public void setDescription(string description)
		{
			this.description = description;
		}

		public string getDataType()
		{
			return dataType;
		}

		public void setDataType(string dataType)
		{
			this.dataType = dataType;
		}

		public int getMaxSize()
		{
			return maxSize;
		}

		/// <summary>
		/// The stored size is the argument times 1000, so setMaxSize(5) makes getMaxSize() return
		/// 5000, not 5. Arguments above int.MaxValue / 1000 (2147483) give a product that does not
		/// fit in an int.
		/// </summary>
		public void setMaxSize(int maxSize)
		{
			this.maxSize = maxSize * KBToBytes;
		}

		public string getConvertTo()
		{
			return convertTo;
		}

		public void setConvertTo(string convertTo)
		{
			this.convertTo = convertTo;
		}

		public bool isPublishMetric()
		{
			return publishMetric;
		}

		public void setPublishMetric(bool publishMetric)
		{
			this.publishMetric = publishMetric;
		}

		/// <summary>
		/// Returns the same field as isPublishMetric, so both read the same value.
		/// </summary>
		public bool getPublishMetric()
		{
			return publishMetric;
		}

		public bool isEncode()
		{
			return encode;
		}

		public void setEncode(bool encode)
		{
			this.encode = encode;
		}


		public bool isConvertToHashCode()
		{
			return convertToHashCode;
		}

		public void setConvertToHashCode(bool convertToHashCode)
		{
			this.convertToHashCode = convertToHashCode;
		}

		public int getHashCodeIndex()
		{
			return hashCodeIndex;
		}

		public void setHashCodeIndex(int hashCodeIndex)
		{
			this.hashCodeIndex = hashCodeIndex;
		}

		public string getAlternateVal()
		{
			return alternateVal;
		}

		public void setAlternateVal(string alternateVal)
		{
			this.alternateVal = alternateVal;
		}

		public string getGraphType()
		{
			return graphType;
		}

		public void setGraphType(string graphType)
		{
			this.graphType = graphType;
		}

		public List<string> getReplaceBy()
		{
			return replaceBy;
		}

		/// <summary>
		/// Each call adds one more entry to replaceBy and keeps earlier entries in the order they
		/// were added.
		/// </summary>
		public void setReplaceBy(string replaceBy)
		{
			this.replaceBy.Add(replaceBy);
		}

		public string getFormula()
		{
			return formula;
		}

		public void setFormula(string formula)
		{
			this.formula = formula;
		}

		public List<int> getDerivedMetricID()
		{
			return derivedMetricID;
		}

		/// <summary>
		/// Adds one id per call; repeated calls build the list, and duplicates are kept.
		/// </summary>
		public void setDerivedMetricID(int derivedMetricID)
		{
			this.derivedMetricID.Add(derivedMetricID);
		}

		public string getPrefixAppend()
		{
			return prefixAppend;
		}

		public void setPrefixAppend(string prefixAppend)
		{
			this.prefixAppend = prefixAppend;
		}


		public string getColKey()
		{
			return colKey;
		}

		public void setColKey(string colKey)
		{
			this.colKey = colKey;
		}

		public bool isConvertDigest()
		{
			return convertDigest;
		}

		public void setConvertDigest(bool convertDigest)
		{
			this.convertDigest = convertDigest;
		}

		public List<string> getDigestArr()
		{
			return digestArr;
		}

		/// <summary>
		/// Appends a single digest entry to digestArr; there is no way here to clear or replace the
		/// list.
		/// </summary>
		public void setDigestArr(string digest)
		{
			digestArr.Add(digest);
		}

		public string getReplDigestChar()
		{
			return replDigestChar;
		}

		public void setReplDigestChar(string replDigestChar)
		{
			this.replDigestChar = replDigestChar;
		}

		public void setDecode(bool decode)
		{
			this.decode = decode;
		}

		public bool getDecode()
		{
			return decode;
		}

		public void setHtmlDecode(bool htmlDecode)
		{
			this.htmlDecode = htmlDecode;
		}

		public bool getHtmlDecode()
		{
			return htmlDecode;
		}

		public Dictionary<string, string> getMappingMap()
		{
			return mappingMap;
		}

		/// <summary>
		/// Uses Dictionary.Add, so a key that is already present throws ArgumentException and a
		/// null key throws ArgumentNullException, unlike an indexer assignment, which would
		/// overwrite.
		/// </summary>
		public void setMappingMap(string key, string val)
		{
			mappingMap.Add(key, val);
		}

		public override string ToString()
		{
			// List fields are concatenated with List's default ToString, which prints the type
			// name rather than the items, and the mapping is shown only by its count.
			return "DBMetricInfo [destID=" + destID + ", columnID=" + columnID + ", divideBy=" + divideBy + ", multiplyBy=" + multiplyBy + ", addBy=" + addBy + ", subtractBy=" + subtractBy + ", description=" + description + ", dataType=" + dataType + ", maxSize=" + maxSize + ", convertTo=" + convertTo + ", publishMetric=" + publishMetric + ", encode=" + encode + ", convertToHashCode=" + convertToHashCode + ", convertToMD5=" + convertToMD5 + ", convertToMD5Id=" + convertToMD5Id + ", hashCodeIndex=" + hashCodeIndex + ", alternateVal=" + alternateVal + ", graphType=" + graphType + ", replaceBy=" + replaceBy + ", formula=" + formula + ", derivedMetricID=" + derivedMetricID + ", prefixAppend=" + prefixAppend + ", colKey=" + colKey + ", convertDigest=" + convertDigest + ", replDigestChar=" + replDigestChar + ", digestArr=" + digestArr + ", skipVal=" + skipVal + ", decode=" + decode + ", htmlDecode = " + htmlDecode + ", mappingMap size = " + mappingMap.Count + "]";
		}
	}
}
