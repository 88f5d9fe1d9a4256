namespace GPProtocol.Entity
{
    /// <summary>
    ///     用户编号范围
    /// </summary>
    public class Range
    {
        /// <summary>
        ///     构造 Range 对象
        /// </summary>
        /// <param name="from">起始编号</param>
        /// <param name="to">结束编号</param>
        public Range(long from, long to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        ///     起始编号
        /// </summary>
        public long From { get; private set; }

        /// <summary>
        ///     结束编号
        /// </summary>
        public long To { get; private set; }
    }
}
