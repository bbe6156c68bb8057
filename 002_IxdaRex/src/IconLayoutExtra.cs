using System.Collections.Generic;
using Seldevel.Model;
using Hops = System.Collections.Generic.List<Seldevel.Model.IHop>;
namespace IxdaRex
{
}
