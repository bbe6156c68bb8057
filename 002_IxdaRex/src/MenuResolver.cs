/*
 * Declares a holder for one static DomainTable and a void callback receiving an Alert with an
 * AlertAction.
 */
using System.Data.SQLite;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class MenuResolver
    {
        internal static DomainTable managerMap;
    }
    public delegate void MenuSerializer(Alert alert, AlertAction action);
}
