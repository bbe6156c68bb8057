using System.Collections.Generic;
using Seldevel.Model;
namespace IxdaRex
{
}
