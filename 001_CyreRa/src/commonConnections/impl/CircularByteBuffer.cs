using System;


namespace CyreRa.commonConnections.impl
{
    /// <summary>
    /// Byte ring buffer between the WebSocket receive callback (write) and the reader of the connection (read).
    /// Safe to use from both threads. When a write does not fit, the buffer grows (no received byte is dropped).
    /// </summary>
    class CircularByteBuffer
    {
        private static String className = "CircularByteBuffer";
        private readonly Object bufferLock = new Object();
        private byte[] buffer;
        private int readIndex = 0;
        private int writeIndex = 0;
        private int count = 0;

        public CircularByteBuffer(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentException("Capacity should be greater than 0, capacity = " + capacity);
            }
            buffer = new byte[capacity];
        }

        public bool isEmpty()
        {
            lock (bufferLock)
            {
                return count == 0;
            }
        }

        public int getReadIndex()
        {
            lock (bufferLock)
            {
                return readIndex;
            }
        }

        public int getWriteIndex()
        {
            lock (bufferLock)
            {
                return writeIndex;
            }
        }

        /// <summary>
        /// Drops all the data.
        /// </summary>
        public void reset()
        {
            lock (bufferLock)
            {
                readIndex = 0;
                writeIndex = 0;
                count = 0;
            }
        }

        /// <summary>
        /// Reads at most length bytes into dst from offset.
        /// </summary>
        /// <returns> number of bytes read, 0 when the buffer is empty </returns>
        public int read(byte[] dst, int offset, int length)
        {
            if (dst == null)
            {
                throw new NullReferenceException("Destination buffer is null");
            }
            if (offset < 0 || length < 0 || offset + length > dst.Length)
            {
                throw new IndexOutOfRangeException("Invalid offset (" + offset + ") or length (" + length + ") for buffer of size " + dst.Length);
            }
            lock (bufferLock)
            {
                int toRead = Math.Min(length, count);
                int firstPart = Math.Min(toRead, buffer.Length - readIndex);
                Buffer.BlockCopy(buffer, readIndex, dst, offset, firstPart);
                if (toRead > firstPart)
                {
                    Buffer.BlockCopy(buffer, 0, dst, offset + firstPart, toRead - firstPart);
                }
                readIndex = (readIndex + toRead) % buffer.Length;
                count -= toRead;
                if (count == 0)
                {
                    readIndex = 0;
                    writeIndex = 0;
                }
                return toRead;
            }
        }

        /// <summary>
        /// Writes length bytes of src from offset.
        /// </summary>
        public void write(byte[] src, int offset, int length)
        {
            if (src == null)
            {
                throw new NullReferenceException("Source buffer is null");
            }
            if (offset < 0 || length < 0 || offset + length > src.Length)
            {
                throw new IndexOutOfRangeException("Invalid offset (" + offset + ") or length (" + length + ") for buffer of size " + src.Length);
            }
            lock (bufferLock)
            {
                if (length > buffer.Length - count)
                {
                    grow(count + length);
                }
                int firstPart = Math.Min(length, buffer.Length - writeIndex);
                Buffer.BlockCopy(src, offset, buffer, writeIndex, firstPart);
                if (length > firstPart)
                {
                    Buffer.BlockCopy(src, offset + firstPart, buffer, 0, length - firstPart);
                }
                writeIndex = (writeIndex + length) % buffer.Length;
                count += length;
            }
        }

        // Called with the lock held: moves the data to the start of a bigger array.
        private void grow(int needed)
        {
            int newCapacity = buffer.Length;
            while (newCapacity < needed)
            {
                newCapacity = newCapacity * 2;
            }
            byte[] newBuffer = new byte[newCapacity];
            int firstPart = Math.Min(count, buffer.Length - readIndex);
            Buffer.BlockCopy(buffer, readIndex, newBuffer, 0, firstPart);
            if (count > firstPart)
            {
                Buffer.BlockCopy(buffer, 0, newBuffer, firstPart, count - firstPart);
            }
            if (CmonLogger.debugLevel >= CmonLogger.DEBUG)
            {
                CmonLogger.debugLog(className, "grow", "Buffer capacity increased from " + buffer.Length + " to " + newCapacity + " bytes, data = " + count + " bytes");
            }
            buffer = newBuffer;
            readIndex = 0;
            writeIndex = count % newCapacity;
        }
    }
}
