/*
 * Converts numbers and text between byte buffers and the forms that device protocols use.
 * Integers, floats and doubles are copied out of a buffer or into it with their byte order
 * reversed by ReverseBytes. Single-byte characters are decoded with a code page, and two checksums
 * are computed: a CRC-16 and a one-byte negated sum. Bytes are also converted to and from pairs of
 * hexadecimal ASCII characters. All members are static and share no state, and the IServices
 * argument is passed only for error reporting.
 */
using System;
using System.Text;

using InSAT.MasterOpc.Common;

namespace Torleria.OPC.Generation8
{
    internal class Service
    {
        public Service()
        {
        }

        /// <summary>
        /// Reverses the span in place. For example, array {1,2,3,4,5} with startIdx 1 and length 3
        /// fills cache with {4,3,2}, so the array becomes {1,4,3,2,5}.
        /// </summary>
        public static void ReverseBytes(byte[] array, int startIdx, int length, InSAT.MasterOpc.Common.IServices Service)
        {
            try
            {
                byte[] cache = new byte[length];
                Array.Copy(array, startIdx, cache, 0, length);
                for (int i = 0; i < length; i++)
                {
                    cache[i] = array[length - 1 - i + startIdx];
                }
                Array.Copy(cache, 0, array, startIdx, length);
            }
            catch (Exception e)
            {
                // An exception from the copies is caught and given to a UserException built with
                // the method name and Service, and it is not rethrown.
                UserException exc = new UserException("ReverseBytes", Service);
            }
        }

        /// <summary>
        /// Works on a 4-byte copy so the source buffer is left untouched. BitConverter uses the
        /// host byte order, so on a little-endian host this reads a big-endian float.
        /// </summary>
        public static float GetAndReverseSingleFromArray(byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = new byte[4];
            Array.Copy(buffer, offset, temp, 0, temp.GetLength(0));
            ReverseBytes(temp, 0, 4, Service);
            return BitConverter.ToSingle(temp, 0);
        }

        public static void SetAndReverseSingleToArray(float val, byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = BitConverter.GetBytes(val);
            ReverseBytes(temp, 0, 4, Service);
            Array.Copy(temp, 0, buffer, offset, 4);
        }

        /// <summary>
        /// Bytes {0x12,0x34} are reversed to {0x34,0x12}, which ToInt16 reads as 0x1234 (4660) on a
        /// little-endian host. The cast to ushort maps a negative short such as -1 back to 65535.
        /// </summary>
        public static ushort GetAndReverseUshortFromArray(byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = new byte[2];
            Array.Copy(buffer, offset, temp, 0, temp.GetLength(0));
            ReverseBytes(temp, 0, 2, Service);
            return (ushort)BitConverter.ToInt16(temp, 0);
        }

        /// <summary>
        /// This is the mirror of GetAndReverseUshortFromArray: the two bytes are written at offset
        /// in reversed host order.
        /// </summary>
        public static void SetAndReverseUshortToArray(ushort val, byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = BitConverter.GetBytes(val);
            ReverseBytes(temp, 0, 2, Service);
            Array.Copy(temp, 0, buffer, offset, 2);
        }

        public static int GetAndReverseIntFromArray(byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = new byte[4];
            Array.Copy(buffer, offset, temp, 0, temp.GetLength(0));
            ReverseBytes(temp, 0, 4, Service);
            return BitConverter.ToInt32(temp, 0);
        }

        public static void SetAndReverseIntToArray(int val, byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = BitConverter.GetBytes(val);
            ReverseBytes(temp, 0, 4, Service);
            Array.Copy(temp, 0, buffer, offset, 4);
        }

        public static double GetAndReverseDoubleFromArray(byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = new byte[8];
            Array.Copy(buffer, offset, temp, 0, temp.GetLength(0));
            ReverseBytes(temp, 0, 8, Service);
            return BitConverter.ToDouble(temp, 0);
        }

        public static void SetAndReverseDoubleToArray(double val, byte[] buffer, int offset, InSAT.MasterOpc.Common.IServices Service)
        {
            byte[] temp = BitConverter.GetBytes(val);
            ReverseBytes(temp, 0, 8, Service);
            Array.Copy(temp, 0, buffer, offset, 8);
        }

        /// <summary>
        /// Each char is cut to its low byte before it is decoded with the code page.
        /// </summary>
        public static string ConvertCharsToString(char[] array, int CodePage, InSAT.MasterOpc.Common.IServices Service)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding(CodePage);

                byte[] chars = new byte[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                    chars[i] = (byte)array[i];
                }

                int count = enc.GetDecoder().GetCharCount(chars, 0, chars.GetLength(0));

                char[] chars1 = new char[count];
                enc.GetDecoder().GetChars(chars, 0, chars.GetLength(0), chars1, 0);

                // Output stops at the first decoded zero character, so a zero-padded field gives
                // only its text.
                string result = "";
                for (int i = 0; i < array.Length; i++)
                {
                    if (chars1[i] == 0)
                        break;
                    result += chars1[i];
                }
                return result;
            }
            catch (Exception e)
            {
                // On any failure the message is logged and an empty string is returned.
                Service.Logger.AddMessage(e.Message);
                return "";
            }
        }

        /// <summary>
        /// Метод вычисления CRC16.
        /// </summary>
        /// <param name="Data">Ссылка на массив данных, для которых подсчитывается CRC16.</param>
        /// <param name="size">Количество байтов для подсчета CRC16.</param>
        /// <returns></returns>
        public static UInt16 Crc16(byte[] Data, ulong size)
        {
            // CRC-16 with start value 0xFFFF and reflected polynomial 0xA001, as used by Modbus
            // RTU. The bytes "123456789" give 0x4B37, and size 0 returns 0xFFFF.
            UInt16 crc = 0xFFFF;
            ulong lsize = size;
            int curByte = 0;
            while (lsize > 0)
            {
                // XORs the data byte into the low byte and keeps the high byte.
                crc = (UInt16)((((crc / 0x100) * 0x100)) | ((crc % 0x100) ^ Data[curByte]));
                for (byte idx = 0; idx < 8; ++idx)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (UInt16)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc = (UInt16)(crc >> 1);
                    }
                }
                --lsize;
                ++curByte;
            }

            return crc;
        }

        /// <summary>
        /// A byte sum negated in two's complement. For example, {1,2,3} sums to 6 and gives 0xFA,
        /// so adding the checksum to the sum gives 0 modulo 256.
        /// </summary>
        public static byte Crc(byte[] Data, UInt16 length)
        {
            byte crc = 0;
            Int16 i = 0;

            for (i = 0; i < length; i++)
                crc += Data[i];
            return crc = (byte)(~crc + 1);
        }

        /// <summary>
        /// Maps a hex digit character to its value. 'A' (0x41) becomes 0x4A and masks to 10, and
        /// '7' (0x37) masks to 7. Only characters whose high nibble is 0x40 get the +9.
        /// </summary>
        public static byte ascii_bin(byte par)
        {
            if ((par & 0xF0) == 0x40)
                par += 9;
            par &= 0x0F;
            return par;
        }

        // из сот в асц 
        public static byte bin_ascii(byte par)
        {
            // 10 gives (1|0x40) = 'A' and 15 gives 'F', while 7 gives 0x37 = '7'.
            if (par > 9)
                par = (byte)((par - 9) | 0x40);
            else
                par = (byte)(par | (byte)0x30);
            return par;
        }

        /// <summary>
        /// Writes the high nibble first, so 0x3C becomes '3' at startInd and 'C' at startInd+1.
        /// </summary>
        public static void BinByteToAsciiByte(byte SrcByte, byte[] DestArr, int startInd)
        {
            int i = 0;
            int[] bit = { 0x04, 0x00 };
            for (i = 0; i < 2; i++)
            {
                DestArr[startInd + i] = bin_ascii((byte)((byte)(SrcByte >> bit[i]) & 0x0F));
            }
        }

        /// <summary>
        /// Reads two characters from ind, so "3C" gives 0x3C. SrcByte is the loop counter first and
        /// then holds the result.
        /// </summary>
        public static byte AsciiByteToBinByte(byte[] Src, int ind)
        {
            byte SrcByte = 0;
            byte[] ascii = new byte[2];
            for (SrcByte = 0; SrcByte < 2; SrcByte++)
                ascii[SrcByte] = ascii_bin(Src[ind + SrcByte]);
            SrcByte = (byte)((byte)(ascii[0] << 4) | ascii[1]);
            return SrcByte;
        }
    }
}
