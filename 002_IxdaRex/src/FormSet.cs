/*
 * Builds a NetworkList menu of maintenance-notice actions: hide, remind in a week, never remind,
 * visit account, recheck status and an explanation item, split into three groups by two
 * separators. Each member carries a StoreInfo number that rises by three, from 8 to 29, in
 * declaration order. All items are created as property initializers before the constructor body
 * runs.
 */
using AppKit;
using LocalizationResources;

namespace IxdaRex
{
    public sealed class FormSet : NetworkList
    {
        public FormSet()
        {
            // With automatic enabling off, AppKit leaves each item's Enabled state as code sets it
            // instead of validating it against a target.
            Menu.AutoEnablesItems = false;
        }

        [StoreInfo(8)]
        public ClientList HideNotification { get; private set; } = new ClientList(Strings.MaintenanceMenuHideNotification);

        [StoreInfo(11)]
        public ClientList RemindInWeek { get; private set; } = new ClientList(Strings.MaintenanceMenuRemindInWeek);

        [StoreInfo(14)]
        public ClientList NeverRemind { get; private set; } = new ClientList(Strings.MaintenanceMenuNeverRemind);

        [StoreInfo(17)]
        public NSMenuItem Seperator1 { get; private set; } = NSMenuItem.SeparatorItem;

        [StoreInfo(20)]
        public ClientList VisitAccount { get; private set; } = new ClientList(Strings.MaintenanceMenuVisitAccount);

        [StoreInfo(23)]
        public ClientList RecheckStatus { get; private set; } = new ClientList(Strings.MaintenanceMenuRecheckStatus);

        [StoreInfo(26)]
        public NSMenuItem Seperator2 { get; private set; } = NSMenuItem.SeparatorItem;

        [StoreInfo(29)]
        public ClientList WhatIsMaintenance { get; private set; } = new ClientList(Strings.MaintenanceMenuWhatIsMaintenance);
    }
}
