namespace GPCommon
{
    /// <summary>
    ///     与 AesCodec 加密结果相同、但不加锁的 AES 算法，一个实例只能由一个线程使用
    /// </summary>
    public sealed class UnsafeAesCodec : AesCodec
    {
        /// <summary>
        ///     以字符串的 UTF8 字节为密钥数据
        /// </summary>
        public UnsafeAesCodec(string key)
            : base(key)
        {
        }

        /// <summary>
        ///     以字节数组为密钥数据
        /// </summary>
        public UnsafeAesCodec(byte[] key)
            : base(key)
        {
        }

        public override byte[] Encrypt(byte[] data, int offset, int count)
        {
            return EncryptBlocks(data, offset, count);
        }

        public override byte[] Decrypt(byte[] data, int offset, int count)
        {
            return DecryptBlocks(data, offset, count);
        }
    }
}
