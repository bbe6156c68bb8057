namespace WebInterface
{
    /// <summary>
    /// Web ids are a session token, this delimiter, then a host ID; a space never occurs in a
    /// SafeBase94 token.
    /// </summary>
    static class Session
    {
        public const string DefaultDelimiter = " ";
    }
}
