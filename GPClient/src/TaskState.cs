namespace GPClient
{
    /// <summary>
    ///     执行状态
    /// </summary>
    public enum TaskState
    {
        /// <summary>
        ///     效果同无
        /// </summary>
        None,

        /// <summary>
        ///     正在执行
        /// </summary>
        Running,

        /// <summary>
        ///     已经被取消
        /// </summary>
        Canceled,

        /// <summary>
        ///     已经完成
        /// </summary>
        Completed,

        /// <summary>
        ///     同已经完成
        /// </summary>
        执行成功 = Completed,

        /// <summary>
        ///     同已经完成
        /// </summary>
        Success = Completed,

        /// <summary>
        ///     执行失败
        /// </summary>
        Failed,

        /// <summary>
        ///     同执行失败
        /// </summary>
        Error = Failed
    }
}
