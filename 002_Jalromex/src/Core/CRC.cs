/*
 * Computes 32-bit CRCs of streams, strings and byte arrays with a 256-entry lookup table. The
 * table is built once, on the first call to any GetCrc32 overload, and held in a lazily created
 * single instance. Every overload runs the same table-driven loop: start the register at all ones,
 * fold in one byte at a time, then invert the result.
 */
using System;
using System.IO;


namespace Jalromex.Core
{
    /// <summary>Computes Cyclic Redundancy Codes that conform to ISO-3309 (used in Ethernet, PKZIP, etc.)</summary>
    public class CRC
    {
        const int BUFFER_SIZE = 1024;

        private static CRC mInstance = null;

        private CRC()
        {
            ulong polynomial = 0xEDB88320;
            crc32Table = new ulong[256];
            ulong i;
            // Each table entry is its byte value pushed through eight right shifts, xoring in the
            // polynomial whenever the bit shifted out is 1. Entries stay below 2^32, so the
            // register never grows past 32 bits.
            for (ulong j = 0; j < 256; j++)
            {
                i = j;
                for (ulong k = 8; k != 0; k--)
                {
                    if ((i & 1) == 1)
                    {
                        i = (i >> 1) ^ polynomial;
                    }
                    else
                    {
                        i = i >> 1;
                    }
                }

                crc32Table[j] = i;
            }
        }

        private ulong[] crc32Table;


        /// <summary>Computes the ISO-3309 Cyclic Redundancy Code (CRC) for the contents of a stream using a pre-loaded table.</summary>
        /// <param name="stream">Stream from which to compute the CRC.</param>
        /// <returns>The CRC value.</returns>
        public static long GetCrc32(Stream stream)
        {
            if (mInstance == null)
            {
                mInstance = new CRC();
            }

            ulong crc32Result;
            crc32Result = 0xFFFFFFFF;

            byte[] buffer = new byte[BUFFER_SIZE];
            int readSize = BUFFER_SIZE;
            // Reads from the stream's current position in 1024-byte chunks until Read returns 0,
            // which leaves the stream at its end.
            int count = stream.Read(buffer, 0, readSize);

            while (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    crc32Result = ((crc32Result) >> 8) ^ mInstance.crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
                }
                count = stream.Read(buffer, 0, readSize);
            }

            // Masking to 32 bits here and the byte overload's xor with 0xFFFFFFFF give the same
            // value, because the register already fits in 32 bits.
            return (long)(~crc32Result & 0xFFFFFFFF);

        }


        public static long GetCrc32(string str)
        {
            if (mInstance == null)
            {
                mInstance = new CRC();
            }

            // Each char is cast to a byte, which keeps only its low eight bits. Characters that
            // differ only above those bits therefore produce the same CRC.
            byte[] buffer = new byte[str.Length];
            for (int i = 0; i < str.Length; ++i)
            {
                buffer[i] = (byte)str[i];
            }

            return GetCrc32(buffer);
        }

        public static long GetCrc32(byte[] by)
        {
            if (mInstance == null)
            {
                mInstance = new CRC();
            }

            ulong crc32Result = 0xFFFFFFFF;

            long len = by.Length;
            for (long i = 0; i < len; i++)
            {
                crc32Result = ((crc32Result) >> 8) ^ mInstance.crc32Table[(crc32Result & 0x000000FF) ^ by[i]];
            }
            return (Convert.ToInt64(crc32Result ^ 0xFFFFFFFF));
        }

    }
}
