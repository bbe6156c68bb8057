using System.Runtime.CompilerServices;
using System.Timers;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;
using Alert = Seldevel.Alerts.Alert;
namespace IxdaRex
{
}
