/*
 * Converts between bytes, hex text and ASCII, splits byte arrays into fixed-size chunks, and packs
 * integers into bytes for device frames. The image splitters add a one-byte chunk index that comes
 * from HexToByte, which keeps only the low byte. IntToByte gives the two-byte big-endian number
 * that the reader API sends for the display value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CydaRel.Util
{
    class HexUtil
    {
        //从串口解析数据时转换成string hex值
        public static string bytesToHexString(byte[] bArray, bool isAddSpace)
        {

            StringBuilder sb = new StringBuilder(bArray.Length);

            string sTemp;

            foreach (byte b in bArray)
            {

                // Each byte is printed in base 16 and padded to two digits, so {0x0A, 0xFF} with
                // spaces gives "0A FF ", ending in a trailing space.
                sTemp = Convert.ToString(0xFF & b, 16);

                if (sTemp.Length < 2)

                    sb.Append(0);

                sb.Append(sTemp.ToUpper());

                if (isAddSpace)
                    sb.Append(' ');

            }

            return sb.ToString();

        }

        //数组转为 ascii 文本。
        public static string ConvertHexToAscii(List<byte> hexList)
        {
            // Encoding.ASCII decodes bytes above 0x7F as '?'.
            return Encoding.ASCII.GetString(hexList.ToArray());
        }

        //字节数组转16进制字符串  
        public static string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data)
            {
                // No separators are added; {0x01, 0xAB} becomes "01AB".
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
            }
            return sb.ToString().ToUpper();
        }

        //字符串转byte[]
        public static byte[] StrToHexByte(string hexString)
        {
            // Spaces are removed and each pair of characters is read as one base-16 byte, so "0A
            // 1B" gives {0x0A, 0x1B}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
        /// <summary>
        /// 单个整数byte型转2进制数组的转换函数，如1换为0000 0001   
        /// </summary>
        /// <param name="vel"></param>
        /// <returns></returns>
        public static byte HexToByte(int vel)
        {
            byte[] result = { (byte)(vel & 0xff), (byte)((vel & 0xff00) >> 8)
            , (byte)((vel & 0xff0000) >> 16), (byte)((vel & 0xff000000) >> 24)};
            // Only the low byte is returned, so 300 gives 0x2C and 256 gives 0x00.
            return result[0];
        }



        // 拆分数据流
        public static List<byte[]> SplitAry(byte[] ary, int subSize)
        {
            // 计算个数
            int count = ary.Length % subSize == 0 ? ary.Length / subSize : ary.Length / subSize + 1;
            // The count is the length divided by subSize, rounded up: 10 bytes with subSize 4 give
            // chunks of 4, 4 and 2. An empty array gives an empty list.
            List<byte[]> subAryList = new List<byte[]>();

            for (int i = 0; i < count; i++)
            {
                int index = i * subSize;

                byte[] subAry = ary.Skip(index).Take(subSize).ToArray();

                subAryList.Add(subAry);
            }
            return subAryList;

        }
        //图片数据拆分 10进到 16进
        public static List<byte[]> SplitAryImgData(byte[] ary, int subSize)
        {
            int count2 = ary.Length % subSize == 0 ? ary.Length / subSize : ary.Length / subSize + 1;
            List<byte[]> subAryList2 = new List<byte[]>();

            for (int i = 0; i < count2; i++)
            {
                int index = i * subSize;
                byte[] subAry = ary.Skip(index).Take(subSize).ToArray();
                // The first chunk is added unprefixed; later chunks start with i-1, so the second
                // chunk carries 0x00 and the third 0x01.
                if (i == 0)
                {
                    subAryList2.Add(subAry);
                    continue;
                }
                else
                {
                    byte[] bytesToSend = new byte[subAry.Length + 1];
                    bytesToSend[0] = HexToByte(i - 1);
                    Array.Copy(subAry, 0, bytesToSend, 1, subAry.Length);
                    subAryList2.Add(bytesToSend);
                }

            }
            return subAryList2;

        }

        public static List<byte[]> SplitAryImgData2(byte[] ary, int subSize)
        {
            int count2 = ary.Length % subSize == 0 ? ary.Length / subSize : ary.Length / subSize + 1;
            List<byte[]> subAryList2 = new List<byte[]>();

            for (int i = 0; i < count2; i++)
            {
                int index = i * subSize;
                byte[] subAry = ary.Skip(index).Take(subSize).ToArray();
                // Every chunk is one byte longer and starts with its own index: 10 bytes with
                // subSize 4 give [00+4 bytes], [01+4 bytes], [02+2 bytes]. The index is cut to its
                // low byte, so the 257th chunk carries 0x00 again.
                byte[] bytesToSend = new byte[subAry.Length + 1];
                bytesToSend[0] = HexToByte(i);
                Array.Copy(subAry, 0, bytesToSend, 1, subAry.Length);
                subAryList2.Add(bytesToSend);

            }
            return subAryList2;

        }


        /// <summary>
        /// 整数byte型转16进制数组的转换函数，如1换为00 01   
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public static byte[] IntToByte(int num)
        {
            // Only the low 16 bits are kept, high byte first: 1 becomes 00 01 and 65535 becomes FF
            // FF.
            byte[] result = { (byte)((num & 0xff00) >> 8), (byte)(num & 0xff) };
            return result;
        }

    }
}
