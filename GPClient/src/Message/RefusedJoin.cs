using System.IO;
using GPCommon;

namespace GPClient.Message
{
    /// <summary>
    ///     拒绝加入群组的消息：群组和用户 | ushort 明文长度 | 密文
    /// </summary>
    public class RefusedJoin : BaseGroupUserMessage
    {
        /// <summary>
        ///     以申请者 RSA 公钥加密的拒绝理由
        /// </summary>
        public byte[] EncryptedGrounds { get; set; }

        /// <summary>
        ///     以申请者 RSA 公钥加密的拒绝理由的明文长度
        /// </summary>
        public ushort EncryptedGroundsLength { get; set; }

        protected override void Read(BinaryReader br)
        {
            base.Read(br);
            EncryptedGroundsLength = br.ReadUInt16();
            EncryptedGrounds = br.ReadBytes(Function.GetRsaDataLength(EncryptedGroundsLength));
        }
    }
}
