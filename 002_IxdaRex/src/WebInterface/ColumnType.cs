/*
 * Eleven route table column kinds, numbered 0 for Hop through 10 for User.
 */
namespace WebInterface
{
    public enum ColumnType
    {
        Hop,
        ErrCount,
        PacketLoss,
        IPAddress,
        DNSName,
        Avg,
        Min,
        Max,
        Cur,
        Graph,
        User
    }
}
