namespace GPClient.Entity
{
    /// <summary>
    ///     文件系统中的对象的状态
    /// </summary>
    public enum ItemState
    {
        /// <summary>
        ///     None
        /// </summary>
        None,

        /// <summary>
        ///     同 None
        /// </summary>
        NormalState = None,

        /// <summary>
        ///     正在被移动或者移动中
        /// </summary>
        Moving,

        /// <summary>
        ///     正在被删除
        /// </summary>
        Deleting,

        /// <summary>
        ///     正在被下载
        /// </summary>
        Downloading,

        /// <summary>
        ///     正在传输，同正在被下载
        /// </summary>
        InDeliver = Downloading,

        /// <summary>
        ///     正在被上传
        /// </summary>
        Uploading
    }
}
