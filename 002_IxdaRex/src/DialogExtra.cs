/*
 * Declares three callbacks: two void ones for aggregation-state and persistence-update arguments,
 * and one returning an int for a BitmapInfo row.
 */
using System.Net.NetworkInformation;
using Seldevel.Model;
using Seldevel.Utils;
namespace IxdaRex
{
    public delegate void DialogManager(Seldevel.Controller.IAggregationProcessState args);
    public delegate void DialogSerializer(Seldevel.Persistence.ISessionPersistenceUpdateArgs args);
    public delegate int DialogStack(BitmapInfo row);
}
