/*
 * Shows one DriveLoader's properties in an array of text labels, indexed by DeviceInfoColumnType.
 * Bind stores the device and writes every column once. It also subscribes each column's update
 * method to a matching device event, so raising that event rewrites only its label. The IP column
 * is written once and gets no subscription. Null strings and a NaN idle time appear as empty text.
 */
using System;
using Foundation;
using AppKit;
using Seldevel.NetworkDiscovery;

namespace IxdaRex
{
    internal sealed class DialogQueue
    {
        public DriveLoader Device { get; private set; }

        /// <summary>
        /// Needs a label at the integer value of each DeviceInfoColumnType member used, because
        /// ReplaceDeviceInfo indexes the array by casting the enum.
        /// </summary>
        public readonly NSTextField[] DeviceInfoLabels;

        /// <summary>
        /// Turns a label into a borderless, transparent, read-only display that cuts overflowing
        /// text at its end.
        /// </summary>
        void ConfigureLabel (NSTextField label1)
        {
            label1.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            label1.DrawsBackground = false;
            label1.Bezeled = false;
            label1.Editable = false;
            label1.Selectable = false;
        }

        void UpdateIP ()
        {
            ReplaceDeviceInfo (DeviceInfoColumnType.IP, Device.IPString);
        }

        /// <summary>
        /// Updates the mac address.
        /// </summary>
        void UpdateMacAddress ()
        {
            ReplaceDeviceInfo (DeviceInfoColumnType.MacAddr, Device.MacAddressString ?? string.Empty);
        }

        /// <summary>
        /// Updates the mac vendor.
        /// </summary>
        void UpdateMacVendor ()
        {
            ReplaceDeviceInfo (DeviceInfoColumnType.MacVender, Device.MacVendorString ?? string.Empty);
        }

        /// <summary>
        /// Updates the device name.
        /// </summary>
        void UpdateDeviceName ()
        {
            ReplaceDeviceInfo (DeviceInfoColumnType.DeviceName, Device.DeviceName ?? string.Empty);
        }

        /// <summary>
        /// Updates the idle ms.
        /// </summary>
        void UpdateIdleMs ()
        {
            // A NaN idle time leaves the label empty. Other values use default double formatting.
            ReplaceDeviceInfo (DeviceInfoColumnType.IdleMs, Double.IsNaN (Device.IdleMs) ? string.Empty : Device.IdleMs.ToString ());
        }

        /// <summary>
        /// Updates the descriptions.
        /// </summary>
        void UpdateDescriptions ()
        {
            ReplaceDeviceInfo (DeviceInfoColumnType.Descriptions, Device.DescriptionsString ?? string.Empty);
        }

        /// <summary>
        /// Updates the discovery protocols.
        /// </summary>
        void UpdateDiscoveryProtocols ()
        {
            ReplaceDeviceInfo (DeviceInfoColumnType.Protocols, Device.DiscoveryProtocolsString ?? string.Empty);
        }

        void ReplaceDeviceInfo (DeviceInfoColumnType index, string value)
        {
            DeviceInfoLabels [(int)index].StringValue = value;
        }

        public void Bind(DriveLoader device)
        {
            // Must be set before the update calls, because each of them reads the Device property
            // rather than the argument.
            Device = device;

            UpdateIP();
            // Every subscription is followed by an immediate update, so the label already shows
            // the current value before the event first fires.
            device.ReplaceRegistry += UpdateMacAddress;
            UpdateMacAddress();
            device.JoinNode += UpdateMacVendor;
            UpdateMacVendor();
            device.RebuildDatabase += UpdateDeviceName;
            UpdateDeviceName();
            device.ExitOptions += UpdateIdleMs;
            UpdateIdleMs();
            device.OrderXmlFile += UpdateDiscoveryProtocols;
            UpdateDiscoveryProtocols();
            device.BuildDomain += UpdateDescriptions;
            UpdateDescriptions();
        }
    }
}
