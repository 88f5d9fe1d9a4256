namespace GPClient.Entity
{
    /// <summary>
    ///     视频会话的数据
    /// </summary>
    public class VisualData
    {
        /// <summary>
        ///     帧的顺序编号
        /// </summary>
        public ushort Index { get; set; }

        /// <summary>
        ///     该帧的播放时长，单位为毫秒，时长为 -1 时表示会话结束
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        ///     加密预览画面的数据长度
        /// </summary>
        public ushort EncryptedPreviewDataLength { get; set; }

        /// <summary>
        ///     加密的预览画面的数据
        /// </summary>
        public byte[] EncryptedPreviewData { get; set; }

        /// <summary>
        ///     加密的画面的数据长度
        /// </summary>
        public int EncryptedDataLength { get; set; }
    }
}
