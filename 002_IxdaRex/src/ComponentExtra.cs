using System.Data.Common;
using System.Data.SQLite;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
namespace IxdaRex
{
}
