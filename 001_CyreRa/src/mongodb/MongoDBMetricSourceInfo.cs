/*
 * Holds a metric source's type, key and subtype as strings. Each one starts as an empty string and
 * holds the last value set.
 */
using System;

namespace CyreRa.mongodb
{
	public class MongoDBMetricSourceInfo
	{
		private String Typ = "";
		private String Key = "";
		private String SubTyp = "";

		public String getType ()
		{
			return Typ;
		}

		public void setType (String Typ)
		{
			this.Typ = Typ;
		}

		public String getKey ()
		{
			return Key;
		}

		public void setKey (String key)
		{
			Key = key;
		}

		public String getSubType ()
		{
			return SubTyp;
		}

		public void setSubType (String SubTyp)
		{
			this.SubTyp = SubTyp;
		}

		public override string ToString ()
		{
			return "MongoDBMetricSourceInfo [Typ=" + Typ + ", Key=" + Key + ", SubTyp=" + SubTyp +  "]";
		}
	}
}
