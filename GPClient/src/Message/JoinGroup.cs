using System.IO;
using GPCommon;

namespace GPClient.Message
{
    /// <summary>
    ///     申请加入群组的消息：群组和用户 | ushort 明文长度 | 密文
    /// </summary>
    public class JoinGroup : BaseGroupUserMessage
    {
        /// <summary>
        ///     以群组 RSA 公钥加密的验证答案
        /// </summary>
        public byte[] EncryptedAnswer { get; set; }

        /// <summary>
        ///     以群组 RSA 公钥加密的验证答案的明文长度
        /// </summary>
        public ushort EncryptedAnswerLength { get; set; }

        protected override void Read(BinaryReader br)
        {
            base.Read(br);
            EncryptedAnswerLength = br.ReadUInt16();
            EncryptedAnswer = br.ReadBytes(Function.GetRsaDataLength(EncryptedAnswerLength));
        }
    }
}
