/*
 * Wraps a stream so that writes are encrypted and reads decrypted in batches of up to 256 codec
 * blocks. Writes collect in a buffer that is encrypted whenever it fills; the partial remainder
 * reaches the base stream only on Flush, padded by the codec. Reads pull whole cipher blocks,
 * decrypt them and hand out plaintext until the length given at construction is used up. With a
 * null codec bytes pass through, reads still capped at that length.
 */
using System;
using System.IO;

namespace GPCommon
{
    /// <summary>
    ///     加密流：写入的数据按块加密后写入基础流，Flush 补齐并写出最后一块；
    ///     读取的数据从基础流按块解密，读到构造时给出的明文长度为止。算法为 null 时原样读写
    /// </summary>
    public class EncryptionStream : Stream
    {
        /// <summary>
        ///     每次加密或解密的块数
        /// </summary>
        private const int BlocksPerTransform = 256;

        private readonly Stream m_BaseStream;
        private readonly ICryptographyCodec m_Codec;
        private readonly long m_Length;
        /// <summary>
        /// Plaintext bytes not yet taken from the base stream; lowered as batches are decrypted, or
        /// as bytes pass through when the codec is null.
        /// </summary>
        private long m_Remaining;
        private byte[] m_WriteBuffer;
        private int m_WriteCount;
        /// <summary>
        /// Decrypted plaintext of the last batch; m_ReadIndex is the next byte to hand out and
        /// m_ReadCount the end of the kept bytes.
        /// </summary>
        private byte[] m_ReadBuffer;
        private int m_ReadIndex;
        private int m_ReadCount;

        /// <summary>
        ///     构造加密流
        /// </summary>
        /// <param name="baseStream">基础流</param>
        /// <param name="codec">加密解密算法，可以为 null</param>
        /// <param name="length">明文长度，读取时读到此长度为止</param>
        public EncryptionStream(Stream baseStream, ICryptographyCodec codec, long length)
        {
            m_BaseStream = baseStream;
            m_Codec = codec;
            m_Length = length;
            m_Remaining = length;
        }

        /// <summary>
        ///     基础流，直接读写它时不经过加密
        /// </summary>
        public Stream BaseStream
        {
            get { return m_BaseStream; }
        }

        public override bool CanRead
        {
            get { return m_BaseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return m_BaseStream.CanWrite; }
        }

        /// <summary>
        ///     构造时给出的明文长度
        /// </summary>
        public override long Length
        {
            get { return m_Length; }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_Codec == null)
            {
                int readed = m_BaseStream.Read(buffer, offset, (int)Math.Min(count, m_Remaining));
                m_Remaining -= readed;
                return readed;
            }

            int total = 0;
            while (total < count)
            {
                // A new batch is decrypted only when the buffer is used up; a false return ends
                // the loop, so at the end of the data Read returns fewer bytes, or zero.
                if (m_ReadIndex == m_ReadCount && !Decrypt(count - total)) break;
                int length = Math.Min(count - total, m_ReadCount - m_ReadIndex);
                Array.Copy(m_ReadBuffer, m_ReadIndex, buffer, offset + total, length);
                m_ReadIndex += length;
                total += length;
            }
            return total;
        }

        /// <summary>
        ///     从基础流读入并解密足够 needed 字节明文的块，流已读完时返回 false
        /// </summary>
        private bool Decrypt(int needed)
        {
            if (m_Remaining == 0) return false;
            // Rounds up to whole blocks: 100 bytes needed with 1000 remaining and 16-byte blocks
            // gives 7 blocks, 112 cipher bytes; a batch never exceeds 256 blocks.
            long blocks = (Math.Min(needed, m_Remaining) + m_Codec.InputBlockSize - 1) / m_Codec.InputBlockSize;
            byte[] data = new byte[Math.Min(blocks, BlocksPerTransform) * m_Codec.OutputBlockSize];
            int length = 0;
            while (length < data.Length)
            {
                int readed = m_BaseStream.Read(data, length, data.Length - length);
                // The base stream may return fewer bytes than asked, so it is read until the batch
                // is full; ending early throws instead of decrypting a partial block.
                if (readed <= 0) throw new EndOfStreamException();
                length += readed;
            }
            m_ReadBuffer = m_Codec.Decrypt(data, 0, data.Length);
            m_ReadIndex = 0;
            // Drops the padding: with 20 bytes remaining, two blocks give 32 plaintext bytes and
            // only 20 are kept.
            m_ReadCount = (int)Math.Min(m_ReadBuffer.Length, m_Remaining);
            m_Remaining -= m_ReadCount;
            return true;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_Codec == null)
            {
                m_BaseStream.Write(buffer, offset, count);
                return;
            }

            if (m_WriteBuffer == null) m_WriteBuffer = new byte[m_Codec.InputBlockSize * BlocksPerTransform];
            while (count > 0)
            {
                int length = Math.Min(count, m_WriteBuffer.Length - m_WriteCount);
                Array.Copy(buffer, offset, m_WriteBuffer, m_WriteCount, length);
                m_WriteCount += length;
                offset += length;
                count -= length;
                // Only a full buffer is encrypted here, so every batch but the last one, written
                // by Flush, is whole blocks.
                if (m_WriteCount == m_WriteBuffer.Length) WriteBlocks();
            }
        }

        /// <summary>
        ///     加密缓存中的数据并写入基础流，不满的最后一块由算法补齐
        /// </summary>
        private void WriteBlocks()
        {
            byte[] data = m_Codec.Encrypt(m_WriteBuffer, 0, m_WriteCount);
            m_BaseStream.Write(data, 0, data.Length);
            m_WriteCount = 0;
        }

        /// <summary>
        ///     写出补齐的最后一块并刷新基础流
        /// </summary>
        public override void Flush()
        {
            if (m_WriteCount > 0) WriteBlocks();
            m_BaseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
