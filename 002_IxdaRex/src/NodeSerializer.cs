namespace IxdaRex {
    /// <summary>
    /// Maps a row to an int.
    /// </summary>
    public delegate int NodeSerializer( DriveService row );
}
