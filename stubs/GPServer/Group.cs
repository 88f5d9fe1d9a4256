// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：群组、成员和群资料，以及公钥服务器上的群公钥。
// 群密钥由客户端生成，替身只保存各成员以自己的 RSA 公钥加密的副本。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GPCommon;
using GPProtocol;
using GPProtocol.Entity;

namespace GPServer
{
    /// <summary>
    ///     群组
    /// </summary>
    public sealed class Group
    {
        public Group()
        {
            Servers = new List<EncryptedServerInfo>();
            Members = new List<GroupMember>();
            Applicants = new HashSet<long>();
            Rejected = new HashSet<long>();
        }

        public long ID { get; set; }

        /// <summary>
        ///     创建该群的事务，提交前不为 0，此时群还不存在
        /// </summary>
        public long Transaction { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public GroupType Type { get; set; }

        public GroupVerType VerType { get; set; }

        public string Question { get; set; }

        /// <summary>
        ///     群的数据服务器，按创建时的顺序：ServerID 由替身分配，EncryptedData 为以群 AES 密钥加密的账号和密码
        /// </summary>
        public List<EncryptedServerInfo> Servers { get; private set; }

        /// <summary>
        ///     群 RSA 公钥（CSP blob）
        /// </summary>
        public byte[] PublicKey { get; set; }

        /// <summary>
        ///     以群 AES 密钥加密的群公告及其明文长度
        /// </summary>
        public ushort BulletinLength { get; set; }

        public byte[] Bulletin { get; set; }

        /// <summary>
        ///     群图片原图及其更改时间（Unix 秒）
        /// </summary>
        public byte[] Picture { get; set; }

        public uint PictureTime { get; set; }

        /// <summary>
        ///     群文件占用的空间（字节）
        /// </summary>
        public long UsedSpace { get; set; }

        /// <summary>
        ///     成员，按加入的先后
        /// </summary>
        public List<GroupMember> Members { get; private set; }

        /// <summary>
        ///     待批准的申请者
        /// </summary>
        public HashSet<long> Applicants { get; private set; }

        /// <summary>
        ///     被拒绝并禁止再申请的用户
        /// </summary>
        public HashSet<long> Rejected { get; private set; }

        /// <summary>
        ///     user 在群中的成员身份，不是成员时为 null
        /// </summary>
        public GroupMember Member(User user)
        {
            return Members.Find(m => m.User == user);
        }

        /// <summary>
        ///     群主和管理员
        /// </summary>
        public IEnumerable<User> Managers
        {
            get { return Members.Where(m => m.Type != GroupMemberType.Member).Select(m => m.User); }
        }
    }

    /// <summary>
    ///     群成员
    /// </summary>
    public sealed class GroupMember
    {
        public User User { get; set; }

        public GroupMemberType Type { get; set; }

        /// <summary>
        ///     群名片，加入时为用户的昵称
        /// </summary>
        public string NikeName { get; set; }

        /// <summary>
        ///     以该成员的 RSA 公钥加密的群 AES 密钥、群 RSA 私钥及其明文长度
        /// </summary>
        public ushort KeyLength { get; set; }

        public byte[] Key { get; set; }

        public ushort PrivateKeyLength { get; set; }

        public byte[] PrivateKey { get; set; }
    }

    public partial class Server
    {
        /// <summary>
        ///     每群最多的成员数
        /// </summary>
        private const int MaxGroupMember = 500;

        /// <summary>
        ///     每群的存储空间（字节）
        /// </summary>
        private const long GroupSpace = 10L << 30;

        private readonly Dictionary<long, Group> m_Groups = new Dictionary<long, Group>();

        /// <summary>
        ///     已建成的群，没有时为 null
        /// </summary>
        private Group FindGroup(long groupID)
        {
            Group group;
            return m_Groups.TryGetValue(groupID, out group) && group.Transaction == 0 ? group : null;
        }

        /// <summary>
        ///     读出群编号，会话的用户是该群成员且身份不低于 rank（群主、管理员、普通成员依次降低）时执行 action
        /// </summary>
        private ErrorCode AsMember(Call call, GroupMemberType rank, Func<Group, GroupMember, ErrorCode> action)
        {
            Group group = FindGroup(call.Reader.ReadInt64());
            GroupMember member = group == null ? null : group.Member(call.Session.User);
            if (member == null) return ErrorCode.该用户不是该组成员;
            return member.Type <= rank ? action(group, member) : ErrorCode.无编辑权限;
        }

        private static string ReadText(BinaryReader reader)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
        }

        /// <summary>
        ///     写入两字节长度前缀的 UTF8 字符串
        /// </summary>
        private static void WriteText(Call call, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            call.Writer.Write((ushort)data.Length);
            call.Writer.Write(data);
        }

        /// <summary>
        ///     读取以成员公钥加密的群私钥和群密钥（先私钥后密钥）
        /// </summary>
        private static void ReadKeys(BinaryReader reader, GroupMember member)
        {
            member.PrivateKeyLength = reader.ReadUInt16();
            member.PrivateKey = reader.ReadBytes(Function.GetRsaDataLength(member.PrivateKeyLength));
            member.KeyLength = reader.ReadUInt16();
            member.Key = reader.ReadBytes(Function.GetRsaDataLength(member.KeyLength));
        }

        private static void WriteGroupInfo(Call call, Group group)
        {
            call.WriteString(group.Name);
            WriteText(call, group.Description);
            call.Writer.Write((byte)group.Type);
            call.Writer.Write((byte)group.VerType);
            call.WriteString(group.Question);
            call.Writer.Write(group.Members.Count);
            call.Writer.Write(MaxGroupMember);
        }

        /// <summary>
        ///     建群：创建者为群主，群在事务提交后才存在
        /// </summary>
        [Command(CommandCode.CreateGroupArg, Access.Login)]
        private ErrorCode CreateGroup(Call call)
        {
            BinaryReader reader = call.Reader;
            User user = call.Session.User;
            Group group = new Group
            {
                Name = Call.ReadString(reader),
                Description = ReadText(reader),
                Type = (GroupType)reader.ReadByte(),
                VerType = (GroupVerType)reader.ReadByte(),
                Question = Call.ReadString(reader)
            };
            GroupMember master = new GroupMember { User = user, Type = GroupMemberType.GroupMaster, NikeName = user.Info.Nickname };
            ReadKeys(reader, master);
            for (int count = reader.ReadByte(); count > 0; count--)
            {
                EncryptedServerInfo server = new EncryptedServerInfo { ServerID = NextID(), ServerTypeID = reader.ReadInt64(), CreationTime = DateTime.Now, EncryptedDataLength = reader.ReadUInt16() };
                server.EncryptedData = reader.ReadBytes(Function.GetAesDataLength(server.EncryptedDataLength));
                group.Servers.Add(server);
            }
            // 激活码：替身不核对（注册也如此）
            Call.ReadString(reader);
            Transaction transaction = FindTransaction(call, reader.ReadInt64());
            if (transaction == null) return ErrorCode.InvalidParameters;

            group.ID = NextID();
            group.Transaction = transaction.ID;
            group.Members.Add(master);
            m_Groups.Add(group.ID, group);
            transaction.Done(() => m_Groups.Remove(group.ID));
            transaction.Commit.Add(() => group.Transaction = 0);
            call.Writer.Write(group.ID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetGroupListArg, Access.Login)]
        private ErrorCode GetGroupList(Call call)
        {
            User user = call.Session.User;
            List<Group> groups = m_Groups.Values.Where(g => g.Transaction == 0 && g.Member(user) != null).ToList();
            call.Writer.Write(groups.Count);
            foreach (Group group in groups)
            {
                call.Writer.Write(group.ID);
                call.Writer.Write(group.Member(user).Type == GroupMemberType.GroupMaster);
                WriteGroupInfo(call, group);
            }
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetGroupKeyArg, Access.Login)]
        private ErrorCode GetGroupKey(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                call.Writer.Write(member.KeyLength);
                call.Writer.Write(member.Key);
                call.Writer.Write(member.PrivateKeyLength);
                call.Writer.Write(member.PrivateKey);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     申请入群：答案以群公钥加密，交给群主和管理员
        /// </summary>
        [Command(CommandCode.JoinGroupArg, Access.Login)]
        private ErrorCode JoinGroup(Call call)
        {
            BinaryReader reader = call.Reader;
            Group group = FindGroup(reader.ReadInt64());
            ushort length = reader.ReadUInt16();
            byte[] answer = reader.ReadBytes(Function.GetRsaDataLength(length));
            User user = call.Session.User;
            if (group == null || group.Member(user) != null) return ErrorCode.InvalidParameters;
            if (group.VerType == GroupVerType.DenyApplication || group.Rejected.Contains(user.ID)) return ErrorCode.命令不受理;
            group.Applicants.Add(user.ID);
            Notify(group.Managers, SystemMessageKind.JoinGroup, group, user, user.Info.Nickname, length, answer);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     群主解散群，其余成员收到被移出群的消息
        /// </summary>
        [Command(CommandCode.DisbandGroupArg, Access.Login)]
        private ErrorCode DisbandGroup(Call call)
        {
            return AsMember(call, GroupMemberType.GroupMaster, (group, member) =>
            {
                m_Groups.Remove(group.ID);
                Notify(group.Members.Where(m => m != member).Select(m => m.User), SystemMessageKind.ExpelledGroup, group, member.User, member.NikeName, 0, null);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     群主把群转让给另一成员，自己成为普通成员
        /// </summary>
        [Command(CommandCode.TransferGroupArg, Access.Login)]
        private ErrorCode TransferGroup(Call call)
        {
            return AsMember(call, GroupMemberType.GroupMaster, (group, member) =>
            {
                long userID = call.Reader.ReadInt64();
                GroupMember target = group.Members.Find(m => m.User.ID == userID);
                if (target == null || target == member) return ErrorCode.InvalidParameters;
                target.Type = GroupMemberType.GroupMaster;
                member.Type = GroupMemberType.Member;
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     退出群（群主须先转让或解散），群主和管理员收到退出的消息
        /// </summary>
        [Command(CommandCode.ExitGroupArg, Access.Login)]
        private ErrorCode ExitGroup(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                if (member.Type == GroupMemberType.GroupMaster) return ErrorCode.操作失败;
                group.Members.Remove(member);
                Notify(group.Managers, SystemMessageKind.ExitGroup, group, member.User, member.NikeName, 0, null);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.SetGroupInfoArg, Access.Login)]
        private ErrorCode SetGroupInfo(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.Name = Call.ReadString(reader);
                group.Description = ReadText(reader);
                group.Type = (GroupType)reader.ReadByte();
                group.VerType = (GroupVerType)reader.ReadByte();
                group.Question = Call.ReadString(reader);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     群资料，谁都可以查（查找群再申请加入）
        /// </summary>
        [Command(CommandCode.GetGroupInfoArg, Access.Login)]
        private ErrorCode GetGroupInfo(Call call)
        {
            Group group = FindGroup(call.Reader.ReadInt64());
            if (group == null) return ErrorCode.InvalidParameters;
            WriteGroupInfo(call, group);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetGroupBulletinArg, Access.Login)]
        private ErrorCode GetGroupBulletin(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                call.Writer.Write(group.BulletinLength);
                call.Writer.Write(group.Bulletin ?? new byte[0]);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.ModifyGroupBulletinArg, Access.Login)]
        private ErrorCode ModifyGroupBulletin(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.BulletinLength = reader.ReadUInt16();
                group.Bulletin = reader.ReadBytes(Function.GetAesDataLength(group.BulletinLength));
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.ModifyGroupDescriptionArg, Access.Login)]
        private ErrorCode ModifyGroupDescription(Call call)
        {
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.Description = ReadText(call.Reader);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.ModifyGroupVerTypeArg, Access.Login)]
        private ErrorCode ModifyGroupVerType(Call call)
        {
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.VerType = (GroupVerType)call.Reader.ReadByte();
                group.Question = Call.ReadString(call.Reader);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.ModifyGroupNameArg, Access.Login)]
        private ErrorCode ModifyGroupName(Call call)
        {
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.Name = Call.ReadString(call.Reader);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.ModifyGroupTypeArg, Access.Login)]
        private ErrorCode ModifyGroupType(Call call)
        {
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.Type = (GroupType)call.Reader.ReadByte();
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.SetGroupPictureArg, Access.Login)]
        private ErrorCode SetGroupPicture(Call call)
        {
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                group.Picture = call.Reader.ReadBytes(call.Reader.ReadInt32());
                group.PictureTime = Function.LocalToUtcDateTime(DateTime.Now);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     群图片，同群资料谁都可以查，预览图同头像
        /// </summary>
        [Command(CommandCode.GetGroupPictureArg, Access.Login)]
        private ErrorCode GetGroupPicture(Call call)
        {
            Group group = FindGroup(call.Reader.ReadInt64());
            PreviewType type = (PreviewType)call.Reader.ReadByte();
            if (group == null) return ErrorCode.InvalidParameters;
            if (group.Picture == null) return ErrorCode.NonContent;
            byte[] image = group.Picture;
            if (type != PreviewType.PreviewOriginalSize) image = Preview(image, type == PreviewType.PreviewBigSize ? 200 : type == PreviewType.PreviewMiddleSize ? 100 : 50);
            call.Writer.Write(image.Length);
            call.Writer.Write(image);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetGroupPictureChangeTimeArg, Access.Login)]
        private ErrorCode GetGroupPictureChangeTime(Call call)
        {
            Group group = FindGroup(call.Reader.ReadInt64());
            if (group == null) return ErrorCode.InvalidParameters;
            if (group.Picture == null) return ErrorCode.NonContent;
            call.Writer.Write(group.PictureTime);
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetGroupMemberListArg, Access.Login)]
        private ErrorCode GetGroupMemberList(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                call.Writer.Write(group.Members.Count);
                foreach (GroupMember item in group.Members)
                {
                    call.Writer.Write(item.User.ID);
                    call.Writer.Write((byte)item.Type);
                    call.WriteString(item.NikeName);
                }
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     移出身份低于自己的成员，被移出者收到消息
        /// </summary>
        [Command(CommandCode.DeleteGroupMemberArg, Access.Login)]
        private ErrorCode DeleteGroupMember(Call call)
        {
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                long userID = call.Reader.ReadInt64();
                GroupMember target = group.Members.Find(m => m.User.ID == userID);
                if (target == null) return ErrorCode.InvalidParameters;
                if (target.Type <= member.Type) return ErrorCode.无编辑权限;
                group.Members.Remove(target);
                Notify(new[] { target.User }, SystemMessageKind.ExpelledGroup, group, member.User, member.NikeName, 0, null);
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.SetGroupMemberNikeNameArg, Access.Login)]
        private ErrorCode SetGroupMemberNikeName(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                member.NikeName = Call.ReadString(call.Reader);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     批准申请：群密钥已由批准者以申请者的公钥加密，申请者收到消息
        /// </summary>
        [Command(CommandCode.AllowJoinGroupArg, Access.Login)]
        private ErrorCode AllowJoinGroup(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                long userID = reader.ReadInt64();
                if (!group.Applicants.Contains(userID)) return ErrorCode.InvalidParameters;
                if (group.Members.Count >= MaxGroupMember) return ErrorCode.操作失败;
                group.Applicants.Remove(userID);
                User user = m_Users[userID];
                GroupMember joined = new GroupMember { User = user, Type = GroupMemberType.Member, NikeName = user.Info.Nickname };
                ReadKeys(reader, joined);
                group.Members.Add(joined);
                Notify(new[] { user }, SystemMessageKind.AllowJoin, group, member.User, member.NikeName, joined.KeyLength, joined.Key);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     拒绝申请：理由以申请者的公钥加密，reject 时禁止其再申请
        /// </summary>
        [Command(CommandCode.RefusedJoinGroupArg, Access.Login)]
        private ErrorCode RefusedJoinGroup(Call call)
        {
            BinaryReader reader = call.Reader;
            return AsMember(call, GroupMemberType.GroupManager, (group, member) =>
            {
                long userID = reader.ReadInt64();
                ushort length = reader.ReadUInt16();
                byte[] grounds = reader.ReadBytes(Function.GetRsaDataLength(length));
                bool reject = reader.ReadBoolean();
                if (!group.Applicants.Remove(userID)) return ErrorCode.InvalidParameters;
                if (reject) group.Rejected.Add(userID);
                Notify(new[] { m_Users[userID] }, SystemMessageKind.RefusedJoin, group, member.User, member.NikeName, length, grounds);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     群主设置另一成员为管理员或普通成员
        /// </summary>
        [Command(CommandCode.SetGroupMemberTypeArg, Access.Login)]
        private ErrorCode SetGroupMemberType(Call call)
        {
            return AsMember(call, GroupMemberType.GroupMaster, (group, member) =>
            {
                long userID = call.Reader.ReadInt64();
                GroupMemberType type = (GroupMemberType)call.Reader.ReadByte();
                GroupMember target = group.Members.Find(m => m.User.ID == userID);
                if (target == null || target == member || type == GroupMemberType.GroupMaster) return ErrorCode.InvalidParameters;
                target.Type = type;
                return ErrorCode.Success;
            });
        }

        [Command(CommandCode.GetGroupUsedSpaceArg, Access.Login)]
        private ErrorCode GetGroupUsedSpace(Call call)
        {
            return AsMember(call, GroupMemberType.Member, (group, member) =>
            {
                call.Writer.Write(GroupSpace);
                call.Writer.Write(group.UsedSpace);
                return ErrorCode.Success;
            });
        }

        /// <summary>
        ///     上传群公钥：属于同一事务中创建的群
        /// </summary>
        [Command(CommandCode.CREATE_GROUP_RSA_REQUEST, Access.Login, Server = PublicKeyServer)]
        private ErrorCode CreateGroupPublicKey(Call call)
        {
            BinaryReader reader = call.Reader;
            byte[] key = reader.ReadBytes(reader.ReadUInt16());
            Transaction transaction = FindTransaction(call, reader.ReadInt64());
            Group group = transaction == null ? null : m_Groups.Values.FirstOrDefault(g => g.Transaction == transaction.ID);
            if (group == null) return ErrorCode.InvalidParameters;
            group.PublicKey = key;
            return ErrorCode.Success;
        }

        [Command(CommandCode.GET_GROUP_RSA_REQUEST, Access.Login, Server = PublicKeyServer)]
        private ErrorCode GetGroupPublicKey(Call call)
        {
            Group group = FindGroup(call.RawReader.ReadInt64());
            if (group == null) return ErrorCode.InvalidParameters;
            call.RawReply = true;
            call.Writer.Write((ushort)group.PublicKey.Length);
            call.Writer.Write(group.PublicKey);
            return ErrorCode.Success;
        }
    }
}
