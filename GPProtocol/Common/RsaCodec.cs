using System.IO;
using System.Security.Cryptography;

namespace GPCommon
{
    /// <summary>
    ///     RSA 加密解密算法，PKCS#1 v1.5 填充，每个明文块最多为密钥字节数减 11
    /// </summary>
    public class RsaCodec : ICryptographyCodec
    {
        private readonly RSACryptoServiceProvider m_Rsa;

        /// <summary>
        ///     生成新的密钥对
        /// </summary>
        public RsaCodec(DataCodecKeyLength length)
        {
            m_Rsa = new RSACryptoServiceProvider((int)length);
        }

        /// <summary>
        ///     导入 ExportKey 导出的公钥或私钥
        /// </summary>
        public RsaCodec(DataCodecKeyLength length, byte[] key)
        {
            m_Rsa = new RSACryptoServiceProvider((int)length);
            m_Rsa.ImportCspBlob(key);
        }

        /// <summary>
        ///     导出密钥
        /// </summary>
        /// <param name="includePrivate">是否包含私钥</param>
        public byte[] ExportKey(bool includePrivate)
        {
            return m_Rsa.ExportCspBlob(includePrivate);
        }

        public int InputBlockSize
        {
            get { return OutputBlockSize - 11; }
        }

        public int OutputBlockSize
        {
            get { return m_Rsa.KeySize / 8; }
        }

        public byte[] Encrypt(byte[] data, int offset, int count)
        {
            return Transform(data, offset, count, InputBlockSize, true);
        }

        public byte[] Decrypt(byte[] data, int offset, int count)
        {
            return Transform(data, offset, count, OutputBlockSize, false);
        }

        private byte[] Transform(byte[] data, int offset, int count, int blockSize, bool encrypt)
        {
            using (MemoryStream output = new MemoryStream())
            {
                for (int i = 0; i < count; i += blockSize)
                {
                    byte[] block = new byte[System.Math.Min(blockSize, count - i)];
                    System.Array.Copy(data, offset + i, block, 0, block.Length);
                    byte[] result = encrypt ? m_Rsa.Encrypt(block, false) : m_Rsa.Decrypt(block, false);
                    output.Write(result, 0, result.Length);
                }
                return output.ToArray();
            }
        }
    }
}
