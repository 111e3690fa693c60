using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

/**
 * One graph of a generic DB monitor: the result set column (1 based) it is read from, its graph index (1..n, the order of
 * the output), the formula map (multiplyby / divideby) and the value mapping (read value -> value sent).
 */
namespace CyreRa.genericdb
{
    public class MappedProperty
    {
        private int columnIndex = -1;
        private int graphIndex = -1;
        private Dictionary<string, double> formulaMap = new Dictionary<string, double>();
        private JObject mappingObj = null;

        public int getColumnIndex()
        {
            return columnIndex;
        }

        public void setColumnIndex(int columnIndex)
        {
            this.columnIndex = columnIndex;
        }

        public int getGraphIndex()
        {
            return graphIndex;
        }

        public void setGraphIndex(int graphIndex)
        {
            this.graphIndex = graphIndex;
        }

        public Dictionary<string, double> getFormulaMap()
        {
            return formulaMap;
        }

        public void setFormulaMap(Dictionary<string, double> formulaMap)
        {
            this.formulaMap = formulaMap ?? new Dictionary<string, double>();
        }

        public JObject getMappingObj()
        {
            return mappingObj;
        }

        public void setMappingObj(JObject mappingObj)
        {
            this.mappingObj = mappingObj;
        }

        public override string ToString()
        {
            StringBuilder formula = new StringBuilder();
            foreach (KeyValuePair<string, double> entry in formulaMap)
            {
                formula.Append(entry.Key).Append("=").Append(entry.Value).Append(" ");
            }
            return "MappedProperty [columnIndex=" + columnIndex + ", graphIndex=" + graphIndex + ", formulaMap=" + formula.ToString().Trim()
                + ", mappingObj=" + (mappingObj == null ? "" : mappingObj.ToString(Newtonsoft.Json.Formatting.None)) + "]";
        }
    }
}
