namespace Seldevel.Persistence
{
    /// <summary>
    /// Whether a squad session's collector was running when the squad last stored it
    /// (ISquadSession.RunningState).
    /// </summary>
    public enum SquadSessionRunningState
    {
        IsNotRunning = 0,
        IsRunning = 1
    }
}
