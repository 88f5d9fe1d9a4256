using System.IO;
using System.Text;

namespace GPClient.Message
{
    /// <summary>
    ///     与群组和用户有关的消息：long 群组编号 | byte 长度 + 群组名 | long 用户编号 | byte 长度 + 用户群名片
    /// </summary>
    public abstract class BaseGroupUserMessage : BaseMessage
    {
        /// <summary>
        ///     群组编号
        /// </summary>
        public long GroupID { get; set; }

        /// <summary>
        ///     群组名称
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        ///     用户编号
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        ///     用户的群名片
        /// </summary>
        public string UserNikeName { get; set; }

        protected override void Read(BinaryReader br)
        {
            GroupID = br.ReadInt64();
            GroupName = Encoding.UTF8.GetString(br.ReadBytes(br.ReadByte()));
            UserID = br.ReadInt64();
            UserNikeName = Encoding.UTF8.GetString(br.ReadBytes(br.ReadByte()));
        }
    }
}
