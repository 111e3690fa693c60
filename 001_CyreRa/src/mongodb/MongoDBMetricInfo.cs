/*
 * Holds the settings parsed for one metric. Scalar fields start with defaults that remain until
 * their setter is called. The exclude-key and replace-filter arrays are filled slot by slot, and
 * the replace-by and mapping dictionaries grow one pair per call. All getters return the stored
 * fields themselves, so changes a caller makes to the returned arrays or dictionaries show up in
 * this instance.
 */
using System.Collections.Generic;

namespace CyreRa.mongodb
{
	public class MongoDBMetricInfo
	{
		private string key = "";
		/// <summary>
		/// -1 remains unless the configuration gives DId. The same goes for convertToMD5ID below
		/// without MD5ID.
		/// </summary>
		private int destinationId = -1;
		/// <summary>
		/// Text "NaN" remains unless the configuration gives AltVal.
		/// </summary>
		private string alternateVal = "NaN";
		private bool publishMetrc = true;
		private string description = "";

		private bool encode = false;
		private string algorithm = "utf-8";
		/// <summary>
		/// Null until setExcludeKey is first called. A metric without ExcKey therefore returns null
		/// from getExcludeKey, not an empty array.
		/// </summary>
		private string[] excludeKey;
		private bool convertToMD5 = false;
		private int convertToMD5ID = -1;
		private bool decode = false;
		private string[] replaceFilter;
		private string replacePattern = "?";
		/// <summary>
		/// 1 for divideBy and multiplyBy and 0 for addBy and diffBy: dividing or multiplying by 1
		/// and adding 0 leave a value unchanged.
		/// </summary>
		private double divideBy = 1;
		private double multiplyBy = 1;
		private double addBy = 0;
		private double diffBy = 0;
		private Dictionary<string, string> replaceBy = new Dictionary<string, string> ();
		/// <summary>
		/// Left at the int default of 0 unless MxSz is given.
		/// </summary>
		private int maxSize;
		private string Append = "";
		private Dictionary<string, string> mappingMap = new Dictionary<string, string> ();

		public string getAppend ()
		{
			return this.Append;
		}

		public void setAppend (string append)
		{
			this.Append = append;
		}

		public string getKey ()
		{
			return this.key;
		}

		public void setKey (string key)
		{
			this.key = key;
		}

		public int getDestinationId ()
		{
			return this.destinationId;
		}

		public void setDestinationId (int destinationId)
		{
			this.destinationId = destinationId;
		}

		public string getAlternateValue ()
		{
			return this.alternateVal;
		}

		public void setAlternateValue (string alternateVal)
		{
			this.alternateVal = alternateVal;
		}
		public bool isPublishMetric ()
		{
			return this.publishMetrc;
		}

		public void setPublishMetric (bool publishMetrc)
		{
			this.publishMetrc = publishMetrc;
		}

		public string getDesc ()
		{
			return this.description;
		}

		public void setDesc (string description)
		{
			this.description = description;
		}

		public bool isEncode ()
		{
			return this.encode;
		}

		public void setEncode (bool encode)
		{
			this.encode = encode;
		}

		public string getAlgorithm ()
		{
			return this.algorithm;
		}

		public void setAlgorithm (string algorithm)
		{
			this.algorithm = algorithm;
		}

		public string[] getExcludeKey ()
		{
			return this.excludeKey;
		}

		/// <summary>
		/// size only matters on the first call, which allocates the array. An index at or past that
		/// first size throws IndexOutOfRangeException.
		/// </summary>
		public void setExcludeKey (string excludeKey, int size, int index)
		{
			if (this.excludeKey == null) {
				this.excludeKey = new string[size];
			}
			this.excludeKey [index] = excludeKey;
		}

		public bool isConvertToMD5 ()
		{
			return this.convertToMD5;
		}

		public void setConvertToMD5 (bool convertToMD5)
		{
			this.convertToMD5 = convertToMD5;
		}
		public int getConvertToMD5ID ()
		{
			return this.convertToMD5ID;
		}

		public void setConvertToMD5ID (int convertToMD5ID)
		{
			this.convertToMD5ID = convertToMD5ID;
		}
		public bool isDecode ()
		{
			return this.decode;
		}

		public void setDecode (bool decode)
		{
			this.decode = decode;
		}

		public string[] getReplaceFilter ()
		{
			return this.replaceFilter;
		}

		/// <summary>
		/// Same slot-filling rule as setExcludeKey: the first call fixes the length, and each call
		/// writes one index.
		/// </summary>
		public void setReplaceFilter (string replaceFilter, int size, int index)
		{
			if (this.replaceFilter == null) {
				this.replaceFilter = new string[size];
			}
			this.replaceFilter [index] = replaceFilter;
		}

		public string getReplacePattern ()
		{
			return this.replacePattern;
		}

		public void setReplacePattern (string replacePattern)
		{
			this.replacePattern = replacePattern;
		}

		public double getDivideBy ()
		{
			return this.divideBy;
		}

		public void setDivideBy (double divideBy)
		{
			this.divideBy = divideBy;
		}

		public double getMultiplyBy ()
		{
			return this.multiplyBy;
		}

		public void setMultiplyBy (double multiplyBy)
		{
			this.multiplyBy = multiplyBy;
		}

		public double getAddBy ()
		{
			return this.addBy;
		}

		public void setAddBy (double addBy)
		{
			this.addBy = addBy;
		}

		public double getDiffBy ()
		{
			return this.diffBy;
		}

		public void setDiffBy (double diffBy)
		{
			this.diffBy = diffBy;
		}

		public Dictionary<string, string> getReplaceBy ()
		{
			return this.replaceBy;
		}

		public void setReplaceBy (string key, string value)
		{
			// Dictionary.Add throws ArgumentException if the key is already present, so each key
			// can be added once per instance.
			this.replaceBy.Add (key, value);
		}

		public int getMaxSize ()
		{
			return this.maxSize;
		}

		public void setMaxSize (int maxSize)
		{
			this.maxSize = maxSize;
		}

		public Dictionary<string, string> getMappingMap ()
		{
			return this.mappingMap;
		}

		public void setMappingMap (string key, string value)
		{
			// Same rule as setReplaceBy: a repeated key throws instead of replacing the earlier
			// value.
			this.mappingMap.Add (key, value);
		}

		public override string ToString ()
		{
			// The arrays and dictionaries are concatenated directly, so they print as type names,
			// not their contents.
			return "MongoDBMetricInfo [key=" + key + ", destinationId=" + destinationId + ", alternateVal="
			+ alternateVal + ", publishMetrc=" + publishMetrc + ", description=" + description + ", encode="
			+ encode + ", algorithm=" + algorithm + ", excludeKey=" + excludeKey + ", convertToMD5="
			+ convertToMD5 + ", convertToMD5ID=" + convertToMD5ID + ", decode=" + decode + ", replaceFilter="
			+ replaceFilter + ", replacePattern=" + replacePattern + ", divideBy=" + divideBy + ", multiplyBy="
			+ multiplyBy + ", addBy=" + addBy + ", diffBy=" + diffBy + ", replaceBy=" + replaceBy + ", maxSize="
			+ maxSize + ","
			+ " Append=" + Append
			+ ", mappingMap=" + mappingMap + "]";
		}

	}
}
