using Seldevel.Model;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Contains the data that can be placed within an alert template.
    /// </summary>
    public class AlertTemplateDataSource
    {
        /// <summary>
        /// Gets or sets the host on which the condition was triggered.  This property may be equal to or different from DestinationHost.
        /// </summary>
        /// <value>The host.</value>
        public IHost Host { get; set; }

        /// <summary>
        /// Gets or sets the collector being used by the triggered alert.
        /// </summary>
        /// <value>The collector.</value>
        [IxdaRex.TemplateHidden]
        public Seldevel.Controller.ICollector Collector { get; set; }

        /// <summary>
        /// Gets or sets the name of the alert.
        /// </summary>
        /// <value>The name of the alert.</value>
        public string AlertName { get; set; }

        /// <summary>
        /// Gets or sets the alert action being performed.
        /// </summary>
        /// <value>The alert action.</value>
        [IxdaRex.TemplateHidden]
        public AlertAction AlertAction { get; set; }

        /// <summary>
        /// Gets the IPHost to which traceroutes are being measured.
        /// </summary>
        /// <value>The host.</value>
        public IHost DestinationHost => Collector?.TargetHost;

        /// <summary>
        /// Gets the name on the configuration being used by Collector.
        /// </summary>
        /// <value>The name of the config.</value>
        public string ConfigName => Collector?.GetConfigurationName() ?? string.Empty;

        /// <summary>
        /// Gets the current local time.
        /// </summary>
        public System.DateTime Now => System.DateTime.Now;

        /// <summary>
        /// Gets the current UTC time.
        /// </summary>
        public System.DateTime UtcNow => System.DateTime.UtcNow;
    }
}
