/*
 * Encrypts and decrypts with AES in ECB mode, keyed by the SHA256 hash of the key data, so key
 * data of any length gives a 32-byte key. Encrypt fills its input out with zero bytes to whole
 * 16-byte blocks; Decrypt returns whole blocks, leaving the caller to trim to the plaintext
 * length.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GPCommon
{
    /// <summary>
    ///     AES 加密解密算法，256 位密钥取自密钥数据的 SHA256，按 16 字节块独立加密，不满的块以 0 补齐。
    ///     同一实例可被多个线程同时使用
    /// </summary>
    public class AesCodec : ICryptographyCodec
    {
        /// <summary>
        /// Each transform has its own lock, so one encryption and one decryption can run at once
        /// while calls of the same kind wait for each other.
        /// </summary>
        private readonly ICryptoTransform m_Encryptor;
        private readonly ICryptoTransform m_Decryptor;

        /// <summary>
        ///     以字符串的 UTF8 字节为密钥数据
        /// </summary>
        public AesCodec(string key)
            : this(Encoding.UTF8.GetBytes(key))
        {
        }

        /// <summary>
        ///     以字节数组为密钥数据
        /// </summary>
        public AesCodec(byte[] key)
        {
            KeyData = key;
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Mode = CipherMode.ECB;
                // With no padding the output has the same length as the input, whole blocks only,
                // and equal 16-byte plaintext blocks give equal ciphertext blocks.
                aes.Padding = PaddingMode.None;
                aes.Key = sha.ComputeHash(key);
                m_Encryptor = aes.CreateEncryptor();
                m_Decryptor = aes.CreateDecryptor();
            }
        }

        /// <summary>
        ///     密钥数据，以它构造的 AesCodec 与本实例加密结果相同
        /// </summary>
        public byte[] KeyData { get; private set; }

        public int InputBlockSize
        {
            get { return 16; }
        }

        public int OutputBlockSize
        {
            get { return 16; }
        }

        public virtual byte[] Encrypt(byte[] data, int offset, int count)
        {
            lock (m_Encryptor) return EncryptBlocks(data, offset, count);
        }

        public virtual byte[] Decrypt(byte[] data, int offset, int count)
        {
            lock (m_Decryptor) return DecryptBlocks(data, offset, count);
        }

        /// <summary>
        ///     不加锁的加密
        /// </summary>
        protected byte[] EncryptBlocks(byte[] data, int offset, int count)
        {
            byte[] block = new byte[Function.GetAesDataLength(count)];
            // The rest of the fresh array stays zero, which is the padding of the last block.
            Array.Copy(data, offset, block, 0, count);
            return Transform(m_Encryptor, block, 0, block.Length);
        }

        /// <summary>
        ///     不加锁的解密
        /// </summary>
        protected byte[] DecryptBlocks(byte[] data, int offset, int count)
        {
            return Transform(m_Decryptor, data, offset, count);
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] data, int offset, int count)
        {
            byte[] output = new byte[count];
            // An empty input skips the transform and gives an empty array.
            if (count > 0) transform.TransformBlock(data, offset, count, output, 0);
            return output;
        }
    }
}
