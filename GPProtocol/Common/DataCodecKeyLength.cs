namespace GPCommon
{
    /// <summary>
    ///     RSA 密钥的位数
    /// </summary>
    public enum DataCodecKeyLength
    {
        /// <summary>
        ///     2048 位
        /// </summary>
        Length2048 = 2048
    }
}
