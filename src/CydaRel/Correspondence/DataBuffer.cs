/*
 * Collects received bytes in a growable ring buffer and hands them back one frame at a time. Add
 * appends a chunk at endIndex, wrapping or enlarging the array when needed. GetFullPackBuf
 * searches from startIndex for a HEAD_1 HEAD_2 pair and the following END_1 END_2 pair (Cmd's
 * framing constants), copies that frame out, validates it with CheckRcv and moves startIndex past
 * it. CleanBuffer resets all state. All three methods work on the same array and two indices under
 * one static lock, so calls from different threads are serialised.
 */
using System;
using CydaRel.API;

namespace CydaRel.Correspondence
{
    /// <summary>
    /// Valid bytes run from startIndex toward endIndex, wrapping past the array end when startIndex
    /// &gt; endIndex. Add can replace LocalBuffer with a larger array, so its length is not fixed
    /// at 20480.
    /// </summary>
    class DataBuffer
    {
        /// <summary>
        /// 缓存
        /// </summary>
        private byte[] LocalBuffer = new byte[20480];
        /// <summary>
        /// 指向缓存开始位置
        /// </summary>
        private int startIndex;
        /// <summary>
        /// 指向缓存最后一个元素
        /// </summary>
        private int endIndex;

        /// <summary>
        /// The lock is static, so every DataBuffer instance shares it. Add, GetFullPackBuf and
        /// CleanBuffer all take it, so appends and extractions never interleave.
        /// </summary>
        private static Object syncRoot = new object();

       /// <summary>
       /// 添加数据
       /// </summary>
       /// <param name="buf"></param>
        public void Add(byte[] buf)
        {
            // Any exception inside is swallowed; the incoming bytes are then dropped with no
            // signal to the caller.
            try
            {
                lock (syncRoot)
                {
                    // In the unwrapped state, data lies between startIndex and endIndex, with free
                    // space after endIndex and before startIndex.
                    if (startIndex <= endIndex)
                    {
                        // When there is room after endIndex, the chunk is written in place.
                        // Example: with length 20480 and endIndex 100, 50 bytes go to 100..149 and
                        // endIndex becomes 150, so endIndex is the next write position.
                        if (LocalBuffer.Length - 1 - endIndex >= buf.Length)
                        {
                            Array.Copy(buf, 0, LocalBuffer, endIndex, buf.Length);
                            endIndex += buf.Length;
                        }
                        else if (startIndex + (LocalBuffer.Length - 1 - endIndex) >= buf.Length)
                        {
                            // In a split write, n bytes fill the array from endIndex to its last
                            // index, the rest go to index 0, and endIndex becomes the count
                            // written there. Example: length 20480, endIndex 20470, startIndex 100
                            // and 30 bytes give n = 10, 20 bytes at 0..19 and endIndex = 20.
                            int n = LocalBuffer.Length - 1 - endIndex + 1;
                            Array.Copy(buf, 0, LocalBuffer, endIndex, n);
                            Array.Copy(buf, n, LocalBuffer, 0, buf.Length - n);
                            endIndex = buf.Length - n;
                        }
                        else
                        {
                            // When neither fits, the array grows by twice the incoming length.
                            // Every existing byte keeps its index and the chunk is appended at
                            // endIndex; startIndex needs no change because nothing is wrapped.
                            Byte[] temp = new Byte[LocalBuffer.Length + buf.Length * 2];
                            Array.Copy(LocalBuffer, 0, temp, 0, LocalBuffer.Length);
                            Array.Copy(buf, 0, temp, endIndex, buf.Length);
                            endIndex += buf.Length;
                            LocalBuffer = temp;
                        }
                    }
                    else
                    {
                        // In the wrapped state, the only free space is the gap from endIndex to
                        // startIndex. The strict > keeps at least one byte between them, so a full
                        // buffer never ends with startIndex == endIndex, which GetFullPackBuf
                        // reads as empty.
                        if (startIndex - endIndex > buf.Length)
                        {
                            Array.Copy(buf, 0, LocalBuffer, endIndex, buf.Length);
                            endIndex += buf.Length;
                        }
                        else
                        {
                            // Growing while wrapped keeps [0, endIndex) in place and appends the
                            // new bytes after it. The older segment from startIndex to the old end
                            // is then moved to the very end of the larger array, so the free gap
                            // stays in the middle.
                            Byte[] temp = new Byte[LocalBuffer.Length + buf.Length * 2];
                            Array.Copy(LocalBuffer, 0, temp, 0, endIndex);
                            Array.Copy(buf, 0, temp, endIndex, buf.Length);
                            endIndex += buf.Length;
                            // These two lines still read the old LocalBuffer length, so they must
                            // run before the assignment below. Example: old length 20480,
                            // startIndex 20000 and 300 new bytes give a new length of 21080; the
                            // 480-byte segment moves to 20600..21079 and startIndex becomes 20600.
                            Array.Copy(LocalBuffer, startIndex, temp, temp.Length - (LocalBuffer.Length - startIndex), LocalBuffer.Length - startIndex);
                            startIndex = temp.Length - (LocalBuffer.Length - startIndex);
                            LocalBuffer = temp;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 获取包
        /// </summary>
        public byte[] GetFullPackBuf()
        {
            // Each call returns at most one checksum-valid frame, or null, and any exception also
            // yields null. A null return may still have moved startIndex past a bad frame or one
            // byte of noise, so calling again without new data can make progress.
            try
            {
                lock (syncRoot)
                {
                    int tempIndex = startIndex;
                    int tempIndex2 = startIndex;
                    bool headFound = false;
                    bool endFound = false;
                    // For unwrapped data the search runs directly in LocalBuffer. When startIndex
                    // equals endIndex the buffer is empty and the final else returns null.
                    if (startIndex < endIndex)
                    {
                        //检查头
                        for (; tempIndex < endIndex - 1; tempIndex++)
                        {
                            // The bound endIndex - 1 keeps tempIndex + 1 inside the written data.
                            // tempIndex2 starts on the HEAD_2 byte, so the tail search begins
                            // right after the head.
                            if (LocalBuffer[tempIndex] == Cmd.HEAD_1 && LocalBuffer[tempIndex + 1] == Cmd.HEAD_2)
                            {
                                tempIndex2 = tempIndex + 1;
                                headFound = true;
                                break;
                            }
                        }
                        //检查尾
                        if (headFound)
                        {
                            // If another head pair appears before any tail, the frame start moves
                            // to it. Bytes from an earlier head that never got a tail are skipped
                            // this way.
                            for (; tempIndex2 < endIndex - 1; tempIndex2++)
                            {
                                if (LocalBuffer[tempIndex2] == Cmd.END_1 && LocalBuffer[tempIndex2 + 1] == Cmd.END_2)
                                {
                                    // tempIndex2 now points at END_2, so the frame is
                                    // tempIndex..tempIndex2 inclusive. Example: 6B 68 01 01 01 00
                                    // 03 B6 16 at indices 0..8 gives tempIndex 0, tempIndex2 8 and
                                    // a 9-byte frame.
                                    tempIndex2++;
                                    endFound = true;
                                    break;
                                }
                                else if (LocalBuffer[tempIndex2] == Cmd.HEAD_1 && LocalBuffer[tempIndex2 + 1] == Cmd.HEAD_2)
                                {
                                    tempIndex = tempIndex2;
                                }
                            }
                            if (endFound)
                            {
                                Byte[] bt = new Byte[(tempIndex2 - tempIndex) + 1];
                                Array.Copy(LocalBuffer, tempIndex, bt, 0, tempIndex2 - tempIndex + 1);
                                if (!CheckRcv(bt))
                                {
                                    bt = null;
                                }
                                if (bt == null)
                                {
                                    // A frame that fails CheckRcv is still consumed. startIndex
                                    // moves past its tail, clamped to endIndex, so the same bytes
                                    // are not examined again.
                                    startIndex = tempIndex2 + 1;
                                    if (startIndex > endIndex)
                                    {
                                        startIndex = endIndex;
                                    }
                                    return null;
                                }
                                else
                                {
                                    startIndex = tempIndex2 + 1;
                                    if (startIndex > endIndex)
                                    {
                                        startIndex = endIndex;
                                    }
                                    return bt;
                                }

                            }
                            else
                            {
                                // A head without a tail consumes nothing, so the partial frame
                                // stays in place until more bytes arrive.
                                return null;
                            }
                        }
                        else
                        {
                            // With no head pair present, one leading byte is dropped per call
                            // unless it is HEAD_1, which may be the first half of a head still
                            // arriving.
                            if (LocalBuffer[startIndex] != Cmd.HEAD_1)
                            {
                                startIndex++;
                            }
                            return null;
                        }
                    }
                    else if (startIndex > endIndex)
                    {
                        // Wrapped data is copied into one linear array: the segment from
                        // startIndex to the end, then the segment from index 0. The same head and
                        // tail search then runs on bt, where positions are offsets from
                        // startIndex.
                        Byte[] bt = new Byte[((LocalBuffer.Length - startIndex) + 1) + (endIndex + 1)];
                        Array.Copy(LocalBuffer, startIndex, bt, 0, LocalBuffer.Length - startIndex);
                        Array.Copy(LocalBuffer, 0, bt, (LocalBuffer.Length - startIndex), endIndex + 1);
                        tempIndex = 0;
                        for (; tempIndex < bt.Length - 2; tempIndex++)
                        {
                            if (bt[tempIndex] == Cmd.HEAD_1 && bt[tempIndex + 1] == Cmd.HEAD_2)
                            {
                                tempIndex2 = tempIndex + 1;
                                headFound = true;
                                break;
                            }
                        }
                        //检查尾
                        if (headFound)
                        {
                            for (; tempIndex2 < bt.Length - 2; tempIndex2++)
                            {
                                if (bt[tempIndex2] == Cmd.END_1 && bt[tempIndex2 + 1] == Cmd.END_2)
                                {
                                    tempIndex2++;
                                    endFound = true;
                                    break;
                                }
                                else if (bt[tempIndex2] == Cmd.HEAD_1 && bt[tempIndex2 + 1] == Cmd.HEAD_2)
                                {
                                    tempIndex = tempIndex2;
                                }
                            }
                            if (endFound)
                            {
                                Byte[] returnByte = new Byte[tempIndex2 - tempIndex + 1];
                                Array.Copy(bt, tempIndex, returnByte, 0, tempIndex2 - tempIndex + 1);
                                if (!CheckRcv(returnByte))
                                {
                                    returnByte = null;
                                }
                                if (returnByte == null)
                                {
                                    // The bt offset is mapped back to the ring by adding it to
                                    // startIndex and subtracting the buffer length if the result
                                    // passes the end. Example: length 20480, startIndex 20475 and
                                    // a tail at bt offset 8 give 20484, then 4.
                                    startIndex += tempIndex2 + 1;
                                    if (startIndex >= LocalBuffer.Length)
                                    {
                                        startIndex = startIndex - LocalBuffer.Length;
                                        if (startIndex > endIndex)
                                        {
                                            startIndex = endIndex;
                                        }
                                    }
                                    return null;
                                }
                                else
                                {
                                    startIndex += tempIndex2 + 1;
                                    if (startIndex >= LocalBuffer.Length)
                                    {
                                        startIndex = startIndex - LocalBuffer.Length;
                                        if (startIndex > endIndex)
                                        {
                                            startIndex = endIndex;
                                        }
                                    }
                                    return returnByte;
                                }
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // This is the same one-byte skip as in the unwrapped case, with
                            // startIndex wrapping to 0 at the end of the array.
                            if (LocalBuffer[startIndex] != Cmd.HEAD_1)
                            {
                                startIndex++;
                                if (startIndex >= LocalBuffer.Length)
                                {
                                    startIndex = 0;
                                    if (startIndex > endIndex)
                                    {
                                        startIndex = endIndex;
                                    }
                                }
                            }
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 校验数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected bool CheckRcv(byte[] data)
        {
            // A frame is valid when the low byte of the sum from index 2 up to the fourth-last
            // byte equals the third-last byte, and frames under 8 bytes are rejected. For the
            // 9-byte conn frame this sums indices 2..5 to 0x03 and compares it with index 6; a
            // 10-byte frame sums 2..6 and compares it with index 7.
            try
            {
                //校验和
                if (data == null || data.Length < 8)
                    return false;
                int tempSum = 0;
                byte checkByte;
                for (int n = 2, j = data.Length - 3; n < j; n++)
                {
                    tempSum = tempSum + data[n];
                }
                checkByte = (byte)(tempSum & 0xff);
                if (data[data.Length - 3] == checkByte)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// 清除buffer
        /// </summary>
        public void CleanBuffer()
        {
            // A fresh 20480-byte array replaces the old one under the shared lock. Any growth made
            // by Add is undone and all unread bytes are discarded.
            lock (syncRoot)
            {
                LocalBuffer = new byte[20480];
                startIndex = 0;
                endIndex = 0;
            }
        }
    }
}
