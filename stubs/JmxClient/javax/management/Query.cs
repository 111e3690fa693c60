// Stand-in for IKVM's javax.management.Query, QueryExp, ValueExp and AttributeValueExp: relational queries on MBean
// attributes, evaluated by the stand-in's queryNames against the attribute values it reads from the server.
using System;
using System.Globalization;

namespace javax.management
{
    public abstract class QueryExp
    {
        internal QueryExp()
        {
        }

        /// <summary>Whether the MBean name satisfies the query, reading its attributes through server.</summary>
        internal abstract bool apply(ObjectName name, MBeanServerConnection server);
    }

    public abstract class ValueExp
    {
        internal ValueExp()
        {
        }

        /// <summary>The value of the expression for the MBean name.</summary>
        internal abstract object apply(ObjectName name, MBeanServerConnection server);
    }

    public class AttributeValueExp : ValueExp
    {
        private readonly string attr;

        internal AttributeValueExp(string attr)
        {
            this.attr = attr;
        }

        internal override object apply(ObjectName name, MBeanServerConnection server)
        {
            return server.getAttribute(name, attr);
        }

        public override string ToString()
        {
            return attr;
        }
    }

    internal class NumericValueExp : ValueExp
    {
        private readonly object val;

        internal NumericValueExp(object val)
        {
            this.val = val;
        }

        internal override object apply(ObjectName name, MBeanServerConnection server)
        {
            return val;
        }

        public override string ToString()
        {
            return Convert.ToString(val, CultureInfo.InvariantCulture);
        }
    }

    internal class BinaryRelQueryExp : QueryExp
    {
        internal enum Relation { GT, LT, GE, LE, EQ }

        private readonly Relation relation;
        private readonly ValueExp exp1;
        private readonly ValueExp exp2;

        internal BinaryRelQueryExp(Relation relation, ValueExp exp1, ValueExp exp2)
        {
            this.relation = relation;
            this.exp1 = exp1;
            this.exp2 = exp2;
        }

        internal override bool apply(ObjectName name, MBeanServerConnection server)
        {
            object val1 = exp1.apply(name, server);
            object val2 = exp2.apply(name, server);
            int cmp;
            if (isNumber(val1) && isNumber(val2))
            {
                if (isIntegral(val1) && isIntegral(val2))
                {
                    cmp = Convert.ToInt64(val1).CompareTo(Convert.ToInt64(val2));
                }
                else
                {
                    cmp = Convert.ToDouble(val1).CompareTo(Convert.ToDouble(val2));
                }
            }
            else if (val1 is string && val2 is string)
            {
                cmp = String.CompareOrdinal((string)val1, (string)val2);
            }
            else if (val1 is bool && val2 is bool)
            {
                return relation == Relation.EQ && val1.Equals(val2);
            }
            else
            {
                // values of different kinds (or null) never satisfy a relation
                return false;
            }

            switch (relation)
            {
                case Relation.GT: return cmp > 0;
                case Relation.LT: return cmp < 0;
                case Relation.GE: return cmp >= 0;
                case Relation.LE: return cmp <= 0;
                default: return cmp == 0;
            }
        }

        private static bool isIntegral(object val)
        {
            return val is long || val is int || val is short || val is byte || val is sbyte
                || val is ulong || val is uint || val is ushort;
        }

        private static bool isNumber(object val)
        {
            return isIntegral(val) || val is double || val is float || val is decimal;
        }

        public override string ToString()
        {
            string op;
            switch (relation)
            {
                case Relation.GT: op = ">"; break;
                case Relation.LT: op = "<"; break;
                case Relation.GE: op = ">="; break;
                case Relation.LE: op = "<="; break;
                default: op = "="; break;
            }
            return "(" + exp1 + ") " + op + " (" + exp2 + ")";
        }
    }

    internal class NotQueryExp : QueryExp
    {
        private readonly QueryExp exp;

        internal NotQueryExp(QueryExp exp)
        {
            this.exp = exp;
        }

        internal override bool apply(ObjectName name, MBeanServerConnection server)
        {
            return !exp.apply(name, server);
        }

        public override string ToString()
        {
            return "not (" + exp + ")";
        }
    }

    public static class Query
    {
        public static QueryExp eq(ValueExp v1, ValueExp v2)
        {
            return new BinaryRelQueryExp(BinaryRelQueryExp.Relation.EQ, v1, v2);
        }

        public static QueryExp not(QueryExp queryExp)
        {
            return new NotQueryExp(queryExp);
        }

        public static QueryExp lt(ValueExp v1, ValueExp v2)
        {
            return new BinaryRelQueryExp(BinaryRelQueryExp.Relation.LT, v1, v2);
        }

        public static QueryExp gt(ValueExp v1, ValueExp v2)
        {
            return new BinaryRelQueryExp(BinaryRelQueryExp.Relation.GT, v1, v2);
        }

        public static QueryExp leq(ValueExp v1, ValueExp v2)
        {
            return new BinaryRelQueryExp(BinaryRelQueryExp.Relation.LE, v1, v2);
        }

        public static QueryExp geq(ValueExp v1, ValueExp v2)
        {
            return new BinaryRelQueryExp(BinaryRelQueryExp.Relation.GE, v1, v2);
        }

        public static AttributeValueExp attr(string name)
        {
            return new AttributeValueExp(name);
        }

        public static ValueExp value(int val)
        {
            return new NumericValueExp(val);
        }
    }
}
