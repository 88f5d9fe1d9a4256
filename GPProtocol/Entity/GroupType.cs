namespace GPProtocol.Entity
{
    /// <summary>
    ///     群组类型，两套名称按顺序一一对应同一值
    /// </summary>
    public enum GroupType : byte
    {
        /// <summary>
        ///     校友同学
        /// </summary>
        Classmate = 0,
        NotVerify = Classmate,

        /// <summary>
        ///     娱乐游戏
        /// </summary>
        Fun = 1,
        VideoGroup = Fun,

        /// <summary>
        ///     亲人朋友
        /// </summary>
        Relative = 2,
        Public = Relative,

        /// <summary>
        ///     兴趣爱好
        /// </summary>
        Sport = 3,
        Friend = Sport,

        /// <summary>
        ///     生活休闲
        /// </summary>
        Amuse = 4,
        HomeGroup = Amuse,

        /// <summary>
        ///     工作同事
        /// </summary>
        Work = 5,
        Private = Work
    }
}
