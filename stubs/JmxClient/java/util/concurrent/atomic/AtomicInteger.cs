// Stand-in for IKVM's java.util.concurrent.atomic.AtomicInteger, over System.Threading.Interlocked.
using System.Threading;

namespace java.util.concurrent.atomic
{
    public class AtomicInteger
    {
        private int value;

        public AtomicInteger(int initialValue)
        {
            this.value = initialValue;
        }

        public int incrementAndGet()
        {
            return Interlocked.Increment(ref value);
        }

        public override string ToString()
        {
            return Volatile.Read(ref value).ToString();
        }
    }
}
