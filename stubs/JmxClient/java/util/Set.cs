// Stand-in for IKVM's java.util.Set and java.util.Iterator (what MBeanServerConnection.queryNames returns), over System.Collections.Generic.
using System;
using System.Collections.Generic;
using System.Text;

namespace java.util
{
    public interface Set
    {
        int size();

        Iterator iterator();
    }

    public interface Iterator
    {
        bool hasNext();

        object next();
    }

    /// <summary>A set that keeps the order its elements were added in (Java's LinkedHashSet).</summary>
    internal class LinkedHashSet : Set
    {
        private readonly List<object> elements = new List<object>();
        private readonly HashSet<object> members = new HashSet<object>();

        internal bool add(object element)
        {
            if (!members.Add(element))
            {
                return false;
            }
            elements.Add(element);
            return true;
        }

        public int size()
        {
            return elements.Count;
        }

        public Iterator iterator()
        {
            return new ListIterator(new List<object>(elements));
        }

        /// <summary>"[e1, e2, ...]" as Java prints a collection.</summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < elements.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(elements[i]);
            }
            return sb.Append(']').ToString();
        }

        private class ListIterator : Iterator
        {
            private readonly List<object> elements;
            private int position;

            internal ListIterator(List<object> elements)
            {
                this.elements = elements;
            }

            public bool hasNext()
            {
                return position < elements.Count;
            }

            public object next()
            {
                if (position >= elements.Count)
                {
                    throw new InvalidOperationException("No more elements");
                }
                return elements[position++];
            }
        }
    }
}
