using System.IO;
using GPCommon;

namespace GPClient.Message
{
    /// <summary>
    ///     群组聊天消息：群组和用户 | ushort 明文长度 | 密文
    /// </summary>
    public class GroupMessage : BaseGroupUserMessage
    {
        /// <summary>
        ///     以群组 AES 密钥加密的消息
        /// </summary>
        public byte[] EncryptedMessage { get; set; }

        /// <summary>
        ///     以群组 AES 密钥加密的消息的明文长度
        /// </summary>
        public ushort EncryptedMessageLength { get; set; }

        protected override void Read(BinaryReader br)
        {
            base.Read(br);
            EncryptedMessageLength = br.ReadUInt16();
            EncryptedMessage = br.ReadBytes(Function.GetAesDataLength(EncryptedMessageLength));
        }
    }
}
