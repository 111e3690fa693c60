using System.Collections.Generic;

/**
 * Orders the mapped properties of a generic DB monitor by graph index (the output order).
 */
namespace CyreRa.genericdb
{
    public class GraphIndexMappedProperty : IComparer<MappedProperty>
    {
        public int Compare(MappedProperty property1, MappedProperty property2)
        {
            if (property1 == null || property2 == null)
            {
                return property1 == null ? (property2 == null ? 0 : -1) : 1;
            }
            return property1.getGraphIndex().CompareTo(property2.getGraphIndex());
        }
    }
}
