using System.IO;
using GPCommon;

namespace GPClient.Message
{
    /// <summary>
    ///     允许加入群组的消息：群组和用户 | ushort 明文长度 | 密文
    /// </summary>
    public class AllowJoin : BaseGroupUserMessage
    {
        /// <summary>
        ///     以申请者 RSA 公钥加密的群组 AES 密钥
        /// </summary>
        public byte[] EncryptedKey { get; set; }

        /// <summary>
        ///     以申请者 RSA 公钥加密的群组 AES 密钥的明文长度
        /// </summary>
        public ushort EncryptedKeyLength { get; set; }

        protected override void Read(BinaryReader br)
        {
            base.Read(br);
            EncryptedKeyLength = br.ReadUInt16();
            EncryptedKey = br.ReadBytes(Function.GetRsaDataLength(EncryptedKeyLength));
        }
    }
}
