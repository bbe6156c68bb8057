namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// Declaration of BoundaryExceptionService for use w/o IOC.
    /// </summary>
    public interface IBoundaryExceptionService
    {
        /// <summary>
        /// Event handler to receive errors that were handled on the server side (because
        /// the client has signed-up).
        /// </summary>
        event IxdaRex.SelectionHelper StrandedServerException;
    }
}
