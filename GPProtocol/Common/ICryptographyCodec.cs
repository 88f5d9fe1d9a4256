namespace GPCommon
{
    /// <summary>
    ///     分块加密解密算法，EncryptionStream 按块调用
    /// </summary>
    public interface ICryptographyCodec
    {
        /// <summary>
        ///     一个明文块的字节数
        /// </summary>
        int InputBlockSize { get; }

        /// <summary>
        ///     一个密文块的字节数
        /// </summary>
        int OutputBlockSize { get; }

        /// <summary>
        ///     加密若干明文块，最后一块可以不满，不满的块按算法补齐
        /// </summary>
        byte[] Encrypt(byte[] data, int offset, int count);

        /// <summary>
        ///     解密若干完整的密文块，返回的明文可能带有补齐的字节
        /// </summary>
        byte[] Decrypt(byte[] data, int offset, int count);
    }
}
