/*
 * Holds one domain's space on one kind of data server. The constructor copies Total and Used from
 * a protocol DomainSpaceInfo and pairs them with the server type, and no member sets any of the
 * three afterwards.
 */
using GPProtocol;
using GPProtocol.Entity;

namespace GPClient.Entity
{
    /// <summary>
    ///     域在一种私有数据服务器上的空间
    /// </summary>
    public class ClientDomainSpaceInfo
    {
        public ClientDomainSpaceInfo(DomainSpaceInfo info, DataServerTypeInfo type)
        {
            Total = info.Total;
            Used = info.Used;
            ServerType = type;
        }

        /// <summary>
        ///     数据服务器类型
        /// </summary>
        public DataServerTypeInfo ServerType { get; private set; }

        /// <summary>
        ///     总空间
        /// </summary>
        public long Total { get; private set; }

        /// <summary>
        ///     已用空间
        /// </summary>
        public long Used { get; private set; }
    }
}
