/*
 * Static helpers used by the port and map-file code: logging through an optional IServices logger,
 * throwing an exception after logging it, and in-place work on unmanaged memory. The memory
 * helpers convert text to a NUL-terminated code page 1251 byte string, reverse bytes or 16-bit
 * words, compute a two's-complement additive checksum, and read or write single bits numbered from
 * the most significant bit of each byte.
 */
using System;
using System.Text;
using Globals;
using Insat.Opc;
using InSAT.MasterOpc.Common;

namespace Globals;
public class CGlobals
{
    /// <summary>
    /// Always throws; the message is logged first when a services object is given, so code after a
    /// call to this is never reached.
    /// </summary>
    public static void ThrowFunction(string pMessage, IServices pService)
    {
        if (pService != null)
        {
            pService.Logger.AddMessage(pMessage);
        }
        throw new Exception(pMessage);
    }

    /// <summary>
    /// Writes each converted byte and then a terminating 0, so pDest must hold the encoded length
    /// plus one byte; characters outside code page 1251 are replaced by the encoder.
    /// </summary>
    public static unsafe void UnicodStrToUnmanagedStr(string pSrc, sbyte* pDest)
    {
        int num = 0;
        byte[] array = null;
        Encoding encoding = null;
        Encoding unicode = null;
        byte[] bytes = null;
        encoding = Encoding.GetEncoding(1251);
        unicode = Encoding.Unicode;
        bytes = unicode.GetBytes(pSrc);
        array = Encoding.Convert(unicode, encoding, bytes);
        for(num = 0; num< array.GetLength(0); num++)
        {
            *(sbyte*)((IntPtr)pDest + num) = (sbyte)(byte)array.GetValue(num);
        }
        *(sbyte*)((IntPtr)pDest + num) = 0;
    }

    public static void AddLogMessage(string pMessage, IServices pService)
    {
        AddLogMessageNoDebugWnd(pMessage, pService);
    }


    public static void AddLogMessageNoDebugWnd(string pMessage, IServices pService)
    {
        if (pService != null)
        {
            pService.Logger.AddMessage(pMessage);
        }
    }

    public static void AddErrorLogMessage(string pMessage, IServices pService)
    {
        string text = null;
        text = "ОШИБКА: " + pMessage;
        AddLogMessage(text, pService);
    }

    /// <summary>
    /// Reverses length bytes in place by swapping from both ends; with an odd length the middle
    /// byte stays, so 01 02 03 becomes 03 02 01.
    /// </summary>
    public static unsafe void ReverseBytes(byte* pSrc, ushort length)
    {
        for (ushort num = 0; num < length / 2; num = (ushort)(num + 1))
        {
            byte b = *(byte*)((IntPtr)pSrc + (int)(length - num - 1));
            *(byte*)((IntPtr)pSrc + (int)(length - num - 1)) = *(byte*)((IntPtr)pSrc + (int)num);
            *(byte*)((IntPtr)pSrc + (int)num) = b;
        }
    }

    /// <summary>
    /// Reverses the order of cnt 16-bit words in place, keeping the byte order inside each word;
    /// with cnt 3, words A B C become C B A.
    /// </summary>
    public static unsafe void SwapWords(void* pStruct, byte cnt)
    {
        byte b = 0;
        ushort num = 0;
        for (b = 0; b < cnt / 2; b = (byte)(b + 1))
        {
            num = *(ushort*)((IntPtr)pStruct + (cnt - b - 1) * 2);
            *(ushort*)((IntPtr)pStruct + (cnt - b - 1) * 2) = *(ushort*)((IntPtr)pStruct + b * 2);
            *(ushort*)((IntPtr)pStruct + b * 2) = num;
        }
    }

    /// <summary>
    /// Sums the bytes modulo 65536 and returns the two's complement, so sum plus result is 0; bytes
    /// 01 02 give 0xFFFD.
    /// </summary>
    public static unsafe ushort Lrc16(byte* pSrc, ushort length)
    {
        ushort num = 0;
        ushort num2 = 0;
        for (num = 0; num < length; num = (ushort)(num + 1))
        {
            num2 = (ushort)(num2 + *((byte*)pSrc + num));
        }
        num2 = (ushort)(~(uint)num2 + 1u);
        return num2;
    }

    /// <summary>
    /// Bit 0 is the most significant bit of the first byte, so NomerBit 10 addresses byte 1 with
    /// mask 0x20. A nonzero Var sets the bit; zero clears it, since ~(~b | mask) equals b &amp;
    /// ~mask.
    /// </summary>
    public static unsafe void gPutBit(byte* ptrMass, int NomerBit, byte Var)
    {
        byte b = 0;
        byte b2 = 0;
        byte* ptr = (byte*)((IntPtr)ptrMass + (byte)(NomerBit / 8));
        b2 = (byte)(128 >> (byte)(NomerBit % 8));
        b = *ptr;
        if (Var != 0)
        {
            b = unchecked((byte)(b | b2));
        }
        else
        {
            b = unchecked((byte)(~(~(uint)b | b2)));
        }
        *ptr = b;
    }

    public static unsafe byte gGetBit(byte* ptrMass, int NomerBit)
    {
        byte result = 0;
        byte b = 0;
        byte* ptr = (byte*)((IntPtr)ptrMass + NomerBit / 8);
        b = (byte)(128 >> NomerBit % 8);
        result = (byte)(((*ptr & b) != 0) ? 1u : 0u);
        return result;
    }

    /// <summary>
    /// Mirrors the bit order, so 0x80 becomes 0x01 and 0x03 becomes 0xC0.
    /// </summary>
    public static unsafe void ReverseBitsOfByte(byte* pSrc)
    {
        int num = 0;
        byte b = *pSrc;
        *pSrc = 0;
        for (num = 0; num < 8; num++)
        {
            if ((unchecked((byte)(128 >> num)) & b) != 0)
            {
                *pSrc = (byte)(*pSrc | (1 << num));
            }
        }
    }

}
