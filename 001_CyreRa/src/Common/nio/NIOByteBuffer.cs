using System;
using System.IO;

namespace CyreRa
{
    /// <summary>
    /// Byte buffer with Java NIO's position / limit rules, used to stage monitor data before it is sent.
    /// Writing: put() at position, up to limit (the capacity after clear()). flip() turns the written bytes into
    /// the readable ones (limit = position, position = 0). getBuffer() gives a copy of the bytes written since
    /// the last clear(), before or after flip().
    /// </summary>
    public class NIOByteBuffer
    {
        private byte[] buffer;
        private int pos;
        private int lim;
        // number of bytes written since the last clear()
        private int count;

        public NIOByteBuffer(int capacity)
        {
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException("capacity", "Buffer capacity can not be negative: " + capacity);
            }
            buffer = new byte[capacity];
            pos = 0;
            lim = capacity;
            count = 0;
        }

        /// Copies len bytes of data from offset off at the position and moves the position past them
        public NIOByteBuffer put(byte[] data, int off, int len)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (off < 0 || len < 0 || off + len > data.Length)
            {
                throw new ArgumentOutOfRangeException("off", "Offset " + off + " and length " + len + " are out of the data of " + data.Length + " bytes");
            }
            if (len > lim - pos)
            {
                throw new InternalBufferOverflowException("No space for " + len + " bytes, remaining = " + (lim - pos));
            }
            Buffer.BlockCopy(data, off, buffer, pos, len);
            pos += len;
            if (pos > count)
            {
                count = pos;
            }
            return this;
        }

        public int position()
        {
            return pos;
        }

        public int limit()
        {
            return lim;
        }

        public int remaining()
        {
            return lim - pos;
        }

        /// Makes the written bytes readable: limit = position, position = 0
        public NIOByteBuffer flip()
        {
            lim = pos;
            pos = 0;
            return this;
        }

        /// Empties the buffer for writing: position = 0, limit = capacity
        public NIOByteBuffer clear()
        {
            pos = 0;
            lim = buffer.Length;
            count = 0;
            return this;
        }

        /// Copy of the bytes written since the last clear()
        public byte[] getBuffer()
        {
            byte[] data = new byte[count];
            Buffer.BlockCopy(buffer, 0, data, 0, count);
            return data;
        }
    }
}
