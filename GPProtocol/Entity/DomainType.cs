namespace GPProtocol.Entity
{
    /// <summary>
    ///     域的类型
    /// </summary>
    public enum DomainType : byte
    {
    }
}
