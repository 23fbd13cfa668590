using System;

namespace EseWindowsControlLibrary
{
    static class crc
    {
        /// <summary>
        /// CRC-16 over the first length bytes: polynomial 0x1021, most significant bit first, no
        /// reflection and no final XOR. A start value of 0 gives the XMODEM variant.
        /// </summary>
        public static UInt16 getMessageCrc(Byte[] message, UInt32 length, UInt16 startValue)
        {
            UInt16 crcValue = startValue;

            for (UInt32 i = 0; i < length; i++)
            {
                crcValue ^= (UInt16)(message[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crcValue & 0x8000) != 0)
                        crcValue = (UInt16)((crcValue << 1) ^ 0x1021);
                    else
                        crcValue = (UInt16)(crcValue << 1);
                }
            }
            return crcValue;
        }
    }
}
