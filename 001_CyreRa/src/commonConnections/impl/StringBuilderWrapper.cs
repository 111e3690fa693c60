/*
 * Buffers text appended in chunks and hands it back from the front, either as char reads of a
 * bounded size or as newline-terminated lines. The data each read returns is removed from the
 * buffer, so the wrapper acts as a FIFO queue of characters. append empties the whole buffer
 * before adding once it has grown past Constants.MAX_LENGTH, which discards any text not yet read.
 */
using System;
using System.Text;
using commonConnections.api;


namespace CyreRa.commonConnections.impl
{
    class StringBuilderWrapper
    {
        private static String className = "StringBuilderWrapper";
        private StringBuilder strBuilder;

        public StringBuilderWrapper(int capacity)
        {
            strBuilder = new StringBuilder(capacity);
        }

        public void emptyBuffer()
        {
            strBuilder.Length = 0;
        }

        public bool isEmpty()
        {
            if ((strBuilder != null) && (strBuilder.Length == 0))
            {
                return true;
            }
            return false;
        }

        public int getLength()
        {
            return strBuilder.Length;
        }

        /// <summary>
        /// Copies at most length chars into dst from offset and removes them from the buffer. With
        /// 10 chars buffered, a length of 4 returns 4 and leaves 6, while a length of 20 returns
        /// 10. An empty buffer returns 0 and leaves dst untouched.
        /// </summary>
        public int readResponse(Char[] dst, int offset, int length)
        {
            int noOfChars = 0;
            if (!isEmpty())
            {
                if (length > strBuilder.Length)
                {
                    strBuilder.CopyTo(0, dst, offset, strBuilder.Length);
                    noOfChars = strBuilder.Length; ;
                }
                else
                {
                    strBuilder.CopyTo(0, dst, offset, length);
                    noOfChars = length;
                }
                strBuilder.Remove(0, noOfChars);
            }
            return noOfChars;
        }

        public String readResponseLine()
        {
            try
            {
                // For a buffer "ab\ncd" the index is 2: "ab" is returned, "ab\n" is removed and
                // "cd" stays. With no newline the method returns null and keeps the buffer intact.
                int inde = strBuilder.ToString().IndexOf("\n");

                if (inde != -1)
                {
                    Char[] data = new char[inde];
                    strBuilder.CopyTo(0, data, 0, inde);
                    strBuilder.Remove(0, inde + 1);
                    return new String(data);
                }
                return null;
            }
            catch (Exception e)
            {
                CmonLogger.stackTraceLog(className, "readResponseLine", "Exception", e);

                return null;
            }
        }

        public StringBuilder append(String str)
        {
            if (strBuilder.Length > Constants.MAX_LENGTH)
            {
                strBuilder.Remove(0, strBuilder.Length);
                strBuilder.Length = 0;
            }
            strBuilder.Append(str);
            return strBuilder;
        }
    }
}
