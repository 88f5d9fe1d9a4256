namespace GPProtocol.Entity
{
    /// <summary>
    ///     预览图的尺寸
    /// </summary>
    public enum PreviewType : byte
    {
        /// <summary>
        ///     大图
        /// </summary>
        PreviewBigSize,

        /// <summary>
        ///     中图
        /// </summary>
        PreviewMiddleSize,

        /// <summary>
        ///     原图
        /// </summary>
        PreviewOriginalSize,

        /// <summary>
        ///     小图
        /// </summary>
        PreviewSmallSize,

        /// <summary>
        ///     同中图
        /// </summary>
        Middle = PreviewMiddleSize,

        /// <summary>
        ///     同小图
        /// </summary>
        Small = PreviewSmallSize
    }
}
