using Seldevel.Model;
using Seldevel.Persistence;
namespace IxdaRex
{
}
