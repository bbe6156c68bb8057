/*
 * Declares a void callback type that receives an ICommentChangeArgs argument.
 */
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
namespace IxdaRex
{
    public delegate void BuilderEventArgs(ICommentChangeArgs args);
}
