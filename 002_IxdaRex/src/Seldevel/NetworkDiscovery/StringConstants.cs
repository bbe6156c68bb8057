/*
 * Static text shown by the network discovery interface: button captions, a name and a description
 * for each of four discovery methods, menu captions for copying host details, and alert messages.
 * Nothing here is computed; other code reads these fields by name.
 */
namespace Seldevel.NetworkDiscovery
{
    public static class StringConstants
    {
        /// <summary>
        /// Unlike the other fields, this one is neither readonly nor initialized, so it holds null
        /// until code assigns it, and it can be changed at run time.
        /// </summary>
        public static string BTN_ADD_SELECTED_SUMMARY;
        public static readonly string BTN_ADD_ALL_SUMMARY = "Add All Hosts";
        public static readonly string BTN_OPEN_TARGET = "Open Target";
        public static readonly string BTN_RESTART_SCAN = "Restart Scan";
        public static readonly string BTN_START_SCAN = "Start Scan";
        public static readonly string BTN_STOP_SCAN = "Stop Scan";

        public static readonly string LABEL_DISCOVERY_METHODS = "Discovery Methods:";
        
        /// <summary>
        /// The two literals are joined with +, so the trailing space in the first one keeps its
        /// last word apart from the next.
        /// </summary>
        public static readonly string PROTO_SUBNET_SCAN_DESC = "Attempts to connect via TCP to every IP address on the target's subnet. This is the " +
                                                    "only protocol that will find all devices on the network.";
        /// <summary>
        /// Each discovery method has a _NAME caption and a matching _DESC description that share
        /// one prefix.
        /// </summary>
        public static readonly string PROTO_SUBNET_SCAN_NAME = "Subnet Scan";
        public static readonly string PROTO_MDNS_DESC = "Uses zero-configuration networking  to wait for devices to broadcast notifications " +
                                             "of their existence on the network.";
        public static readonly string PROTO_MDNS_NAME = "mDNS/DNS-SD";
        public static readonly string PROTO_SSDP_DESC = "Uses Universal Plug and Play (UPnP) to search for devices on the network.";
        public static readonly string PROTO_SSDP_NAME = "SSDP";
        public static readonly string PROTO_ARP_DESC = "Queries ARP cache of the target host to find locally-connected devices.";
        public static readonly string PROTO_ARP_NAME = "ARP";

        public static readonly string MENU_ITEM_COPY_IP = "Copy IP Address";
        public static readonly string MENU_ITEM_COPY_MAC = "Copy MAC Address";
        public static readonly string MENU_ITEM_COPY_HOSTNAME = "Copy Hostname";
        public static readonly string ALERT_ENABLE_METHOD_TO_START = "Must enable at least 1 discovery method.";
        public static readonly string ALERT_SELECT_ITEM_TO_TRACE = "Please select a target to ping";
        public static readonly string NEW_SUMMARY_NAME = "New Summary";
    }
}
