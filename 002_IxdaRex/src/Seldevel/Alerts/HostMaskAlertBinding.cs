/*
 * Binds an alert, by ID, to an IPMask value of type StoreTable.
 */
namespace Seldevel.Alerts
{
    public class HostMaskAlertBinding
    {
        public int ID { get; set; }

        public int AlertID { get; set; }

        public IxdaRex.StoreTable IPMask { get; set; }
    }
}
