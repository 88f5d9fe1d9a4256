// 服务器替身的一部分（代替客户端所连接的服务器，只供开发和测试用）：好友、好友分组和好友请求。
// 备注名和分组名是客户端以自己的数据密钥加密的数据，原样保存。
using System.Collections.Generic;
using System.IO;
using GPCommon;
using GPProtocol;

namespace GPServer
{
    /// <summary>
    ///     好友项：所在分组（0 为不分组）和加密的备注名
    /// </summary>
    public sealed class Friend
    {
        public long GroupID { get; set; }

        public byte RemarkLength { get; set; }

        public byte[] Remark { get; set; }
    }

    /// <summary>
    ///     好友分组，名称为加密数据
    /// </summary>
    public sealed class FriendGroup
    {
        public long ID { get; set; }

        public byte NameLength { get; set; }

        public byte[] Name { get; set; }
    }

    public partial class User
    {
        private readonly List<FriendGroup> m_FriendGroups = new List<FriendGroup>();
        private readonly Dictionary<long, Friend> m_Friends = new Dictionary<long, Friend>();
        private readonly Dictionary<long, Friend> m_FriendRequests = new Dictionary<long, Friend>();

        public List<FriendGroup> FriendGroups
        {
            get { return m_FriendGroups; }
        }

        /// <summary>
        ///     好友，键为好友的用户 ID
        /// </summary>
        public Dictionary<long, Friend> Friends
        {
            get { return m_Friends; }
        }

        /// <summary>
        ///     收到的好友请求，键为请求者的用户 ID，值为同意后请求者一方的好友项
        /// </summary>
        public Dictionary<long, Friend> FriendRequests
        {
            get { return m_FriendRequests; }
        }
    }

    public partial class Server
    {
        /// <summary>
        ///     会话用户以外的用户，没有时为 null
        /// </summary>
        private User OtherUser(Call call, long userID)
        {
            User user = TargetUser(call, userID);
            return user == call.Session.User ? null : user;
        }

        private static bool HasFriendGroup(User user, long groupID)
        {
            return groupID == 0 || user.FriendGroups.Exists(g => g.ID == groupID);
        }

        /// <summary>
        ///     读取一字节明文长度及其加密的备注名
        /// </summary>
        private static Friend ReadFriend(BinaryReader reader, long groupID)
        {
            byte length = reader.ReadByte();
            return new Friend { GroupID = groupID, RemarkLength = length, Remark = reader.ReadBytes(Function.GetAesDataLength(length)) };
        }

        [Command(CommandCode.AddFriendArg, Access.Login)]
        private ErrorCode AddFriend(Call call)
        {
            BinaryReader reader = call.Reader;
            User friend = OtherUser(call, reader.ReadInt64());
            Friend request = ReadFriend(reader, reader.ReadInt64());
            if (friend == null) return ErrorCode.USER_ID_NOT_FIND;
            if (!HasFriendGroup(call.Session.User, request.GroupID)) return ErrorCode.InvalidParameters;
            // 验证信息只给对方看，替身没有转交的途径，不保存
            friend.FriendRequests[call.Session.User.ID] = request;
            return ErrorCode.Success;
        }

        [Command(CommandCode.AcceptFriendRequestArg, Access.Login)]
        private ErrorCode AcceptFriendRequest(Call call)
        {
            BinaryReader reader = call.Reader;
            User user = call.Session.User;
            User requester = OtherUser(call, reader.ReadInt64());
            Friend friend = ReadFriend(reader, reader.ReadInt64());
            Friend request;
            if (requester == null || !user.FriendRequests.TryGetValue(requester.ID, out request) || !HasFriendGroup(user, friend.GroupID)) return ErrorCode.InvalidParameters;
            user.FriendRequests.Remove(requester.ID);
            user.Friends[requester.ID] = friend;
            requester.Friends[user.ID] = request;
            return ErrorCode.Success;
        }

        [Command(CommandCode.RejectFriendRequestArg, Access.Login)]
        private ErrorCode RejectFriendRequest(Call call)
        {
            return call.Session.User.FriendRequests.Remove(call.Reader.ReadInt64()) ? ErrorCode.Success : ErrorCode.InvalidParameters;
        }

        /// <summary>
        ///     删除好友，双方互相删除
        /// </summary>
        [Command(CommandCode.DeleteFriendArg, Access.Login)]
        private ErrorCode DeleteFriend(Call call)
        {
            User user = call.Session.User;
            User friend = OtherUser(call, call.Reader.ReadInt64());
            if (friend == null || !user.Friends.Remove(friend.ID)) return ErrorCode.InvalidParameters;
            friend.Friends.Remove(user.ID);
            return ErrorCode.Success;
        }

        [Command(CommandCode.MoveFriendArg, Access.Login)]
        private ErrorCode MoveFriend(Call call)
        {
            User user = call.Session.User;
            Friend friend;
            if (!user.Friends.TryGetValue(call.Reader.ReadInt64(), out friend)) return ErrorCode.InvalidParameters;
            long groupID = call.Reader.ReadInt64();
            if (!HasFriendGroup(user, groupID)) return ErrorCode.InvalidParameters;
            friend.GroupID = groupID;
            return ErrorCode.Success;
        }

        [Command(CommandCode.CreateFriendGroupArg, Access.Login)]
        private ErrorCode CreateFriendGroup(Call call)
        {
            byte length = call.Reader.ReadByte();
            FriendGroup group = new FriendGroup { ID = NextID(), NameLength = length, Name = call.Reader.ReadBytes(Function.GetAesDataLength(length)) };
            call.Session.User.FriendGroups.Add(group);
            call.Writer.Write(group.ID);
            return ErrorCode.Success;
        }

        /// <summary>
        ///     删除好友分组，其中的好友改为不分组
        /// </summary>
        [Command(CommandCode.DeleteFriendGroupArg, Access.Login)]
        private ErrorCode DeleteFriendGroup(Call call)
        {
            User user = call.Session.User;
            long groupID = call.Reader.ReadInt64();
            if (user.FriendGroups.RemoveAll(g => g.ID == groupID) == 0) return ErrorCode.InvalidParameters;
            foreach (Friend friend in user.Friends.Values)
            {
                if (friend.GroupID == groupID) friend.GroupID = 0;
            }
            return ErrorCode.Success;
        }

        [Command(CommandCode.GetFriendListArg, Access.Login)]
        private ErrorCode GetFriendList(Call call)
        {
            call.Writer.Write(call.Session.User.Friends.Count);
            foreach (KeyValuePair<long, Friend> pair in call.Session.User.Friends)
            {
                User friend = m_Users[pair.Key];
                call.Writer.Write(friend.ID);
                call.WriteString(friend.Info.Nickname);
                call.WriteString(friend.Info.Description);
                call.Writer.Write((byte)friend.Info.Gender);
                call.Writer.Write(friend.Info.Age);
                call.WriteString(friend.Info.EMail);
                call.Writer.Write(pair.Value.RemarkLength);
                call.Writer.Write(pair.Value.Remark);
                call.Writer.Write(pair.Value.GroupID);
            }
            return ErrorCode.Success;
        }

        /// <summary>
        ///     好友分组列表，分组类型都为 0（替身不区分类型）
        /// </summary>
        [Command(CommandCode.GetFriendGroupListArg, Access.Login)]
        private ErrorCode GetFriendGroupList(Call call)
        {
            call.Writer.Write(call.Session.User.FriendGroups.Count);
            foreach (FriendGroup group in call.Session.User.FriendGroups)
            {
                call.Writer.Write(group.ID);
                call.Writer.Write((byte)0);
                call.Writer.Write(group.NameLength);
                call.Writer.Write(group.Name);
            }
            return ErrorCode.Success;
        }
    }
}
