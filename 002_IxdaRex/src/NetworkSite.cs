/*
 * Exception that carries only a message, which it passes to the base class.
 */
using System;
namespace IxdaRex
{
  public sealed class NetworkSite : Exception
  {
    public NetworkSite(string message)
      : base(message)
    {
    }
  }
}
