/*
 * Registers one object with the shared Apple event manager for internet GetUrl events and forwards
 * each URL whose host passes a check. Accepted URLs go to UrlRequested subscribers, or are parked
 * in PendingPowerupUrl when nobody has subscribed yet, so a later subscriber can pick them up.
 */
using System;

using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
    public sealed class DeviceSerializer : NSObject
    {
        private const uint DirectObjectKeyword = 757935405;

        private static DeviceSerializer _instance;

        public static event Action<Uri> UrlRequested;

        public static Uri PendingPowerupUrl { get; set; }

        private DeviceSerializer()
        {
            Selector selector = new Selector(BuilderResolver.IncreaseConfig(8121));
            NSAppleEventManager.SharedAppleEventManager.SetEventHandler(this, selector, AEEventClass.Internet, AEEventID.GetUrl);
        }

        /// <summary>
        /// Only the first call creates the instance and registers the handler; later calls do
        /// nothing.
        /// </summary>
        public static void applicationWillFinishLaunching()
        {
            if (_instance == null)
                _instance = new DeviceSerializer();
        }

        [Export("handleGetURLEvent:withReplyEvent:")]
        private void HandleGetUrlEvent(NSAppleEventDescriptor descriptor, NSAppleEventDescriptor replyEvent)
        {
            // The constant is passed as the keyword selecting which parameter of the incoming
            // event holds the URL text.
            string url = descriptor.ParamDescriptorForKeyword(DirectObjectKeyword).StringValue;
            // A relative or malformed string makes the Uri constructor throw here, before any
            // check runs.
            var uri = new Uri(url);

            if (RegistrySerializer.IncreaseConfig(uri.Host, BuilderResolver.IncreaseConfig(8110)))
            {
                // With no subscriber, each new URL overwrites any earlier pending one, so only the
                // last is kept.
                if (UrlRequested != null)
                    UrlRequested(uri);
                else
                    PendingPowerupUrl = uri;
            }
        }
    }
}
