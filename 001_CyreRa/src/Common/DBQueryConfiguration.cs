using System.Collections.Generic;

/**
 * DB Query Configuration representation class.
 * This class holds the query configurations read from DBMon.json file.
 */
namespace CyreRa
{
    /// <summary>
    /// Both lists start empty and the getters return them directly, so callers can change the
    /// configuration through them. The Add methods append without checking for duplicates or null.
    /// </summary>
    public class DBQueryConfiguration {

        string className = "DBQueryConfiguration";

        List<DBMetricInfo> metricMetaInfo = new List<DBMetricInfo>();
        
        List<DBVersionInfo> verionWiseQueryInfo = new List<DBVersionInfo>();

        public List<DBMetricInfo> getMetricMetaDataList() {
            return metricMetaInfo;
        }


        public void AddMetricMetaData(DBMetricInfo metricMetaInfo)
        {
            this.metricMetaInfo.Add(metricMetaInfo);
        }

        public List<DBVersionInfo> getVerionWiseQueryInfo()
        {
            return verionWiseQueryInfo;
        }


        public void AddVerionWiseQueryInfo(DBVersionInfo verionWiseQueryInfo)
        {
            this.verionWiseQueryInfo.Add(verionWiseQueryInfo);
        }

        /// <summary>
        /// Lower-case name, so it does not override object.ToString. Concatenating or interpolating
        /// an instance still prints the type name.
        /// </summary>
        public string toString(){
            return className + " : [" + "verionWiseQueryInfo Count = " + verionWiseQueryInfo.Count + ", metricMetaDataList Count = " + metricMetaInfo.Count + "]";
        }

    }/**End of class DBQueryConfiguration*/

}/**End of namespace CyreRa */
