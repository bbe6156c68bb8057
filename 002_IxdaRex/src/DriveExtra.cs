using System.IO;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using BinaryWriter = System.IO.BinaryWriter;
namespace IxdaRex
{
}
