/*
 * Delegate receiving ICollectorStatusEventArgs; ICollector.StatusChanged is declared with this
 * type.
 */
using Foundation;
using AppKit;
using System.Net.Sockets;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	public delegate void ProcessDesigner (ICollectorStatusEventArgs status);
}
