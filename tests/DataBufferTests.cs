/*
 * Feeds DataBuffer whole frames with Add and pulls them back out with GetFullPackBuf. The tests
 * check frame order, the skipping of a frame whose checksum is off, frames that wrap past the end
 * of its 20480 bytes, and CleanBuffer.
 */
using CydaRel.Correspondence;
using Xunit;

namespace CydaRel.Tests
{
    /// <summary>
    /// DataBuffer: frames (6B 68 ... checksum B6 16) in, whole frames out, across the end of its 20480 bytes
    /// </summary>
    public class DataBufferTests
    {
        private readonly DataBuffer buffer = new DataBuffer();

        /// <summary>
        /// The checksum byte is the sum, mod 256, of the bytes from index 2 up to the byte before
        /// it, plus checksumOffset. For example, Frame(6) gives 6B 68 22 22 B6 16.
        /// </summary>
        private static byte[] Frame(int length, int checksumOffset = 0)
        {
            byte[] frame = new byte[length];
            frame[0] = 0x6B;
            frame[1] = 0x68;
            for (int i = 2; i < length - 3; i++)
            {
                frame[i] = (byte)(0x20 + i % 64);
                frame[length - 3] += frame[i];
            }
            frame[length - 3] += (byte)checksumOffset;
            frame[length - 2] = 0xB6;
            frame[length - 1] = 0x16;
            return frame;
        }

        /// <summary>
        /// The next whole frame, past what is skipped one call at a time
        /// </summary>
        private byte[] Next()
        {
            // Five calls bound the loop, so an empty buffer yields null instead of spinning
            // forever.
            for (int i = 0; i < 5; i++)
            {
                byte[] frame = buffer.GetFullPackBuf();
                if (frame != null)
                {
                    return frame;
                }
            }
            return null;
        }

        [Fact]
        public void Frames_ComeOutInOrder_PastABadChecksum_AndWhenOneFillsTheGapWhileWrapped()
        {
            // After the two 50-byte frames, wrapped starts at byte 100 and ends 20 bytes past the
            // buffer's end. Then after's 80 bytes fill exactly the 80 bytes freed before byte 100.
            byte[] good = Frame(50), wrapped = Frame(20400), after = Frame(80);
            buffer.Add(Frame(50, 1));
            buffer.Add(good);
            Assert.Equal(good, Next());
            buffer.Add(wrapped);
            buffer.Add(after);
            Assert.Equal(wrapped, Next());
            Assert.Equal(after, Next());
            Assert.Null(Next());
        }

        [Fact]
        public void AFrameEndingAtTheBufferEnd_LeavesTheWholeBufferForTheNext()
        {
            // 100 + 20380 makes the second frame end exactly at byte 20480, and the third frame
            // then takes the whole buffer.
            byte[] first = Frame(100), last = Frame(20380), next = Frame(20480);
            buffer.Add(first);
            Assert.Equal(first, Next());
            buffer.Add(last);
            Assert.Equal(last, Next());
            buffer.Add(next);
            Assert.Equal(next, Next());
        }

        [Fact]
        public void CleanBuffer_AfterTheBufferGrew_DropsItsData_AndTakesNewFrames()
        {
            byte[] frame = Frame(50);
            // Together these two frames come to 21000 bytes, more than the buffer's 20480.
            buffer.Add(Frame(20000));
            buffer.Add(Frame(1000));
            buffer.CleanBuffer();
            buffer.Add(frame);
            Assert.Equal(frame, Next());
            Assert.Null(Next());
        }
    }
}
