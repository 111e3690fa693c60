// Stand-in for IKVM's javax.management.MBeanInfo and MBeanAttributeInfo: the attributes of an MBean, each with its name
// and its Java type name ("long", "int", "javax.management.openmbean.CompositeData", ...).
namespace javax.management
{
    public class MBeanInfo
    {
        private readonly MBeanAttributeInfo[] attributes;

        internal MBeanInfo(MBeanAttributeInfo[] attributes)
        {
            this.attributes = attributes;
        }

        public MBeanAttributeInfo[] getAttributes()
        {
            return (MBeanAttributeInfo[])attributes.Clone();
        }
    }

    public class MBeanAttributeInfo
    {
        private readonly string name;
        private readonly string type;

        internal MBeanAttributeInfo(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        public string getName()
        {
            return name;
        }

        public string getType()
        {
            return type;
        }

        public override string ToString()
        {
            return "javax.management.MBeanAttributeInfo[name=" + name + ", type=" + type + "]";
        }
    }
}
