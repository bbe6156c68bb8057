using MetaUI;
using model = Seldevel.Model;
namespace IxdaRex
{
}
