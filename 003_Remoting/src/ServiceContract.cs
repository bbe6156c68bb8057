/*
 * Declares marker attributes for service interfaces and for their methods and events.
 */
using System;

namespace Remoting
{
  [AttributeUsage(AttributeTargets.Interface)]
  public class ServiceContract : Attribute
  {

  }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Event)]
  public class ServiceMethod : Attribute
  {

  }
}
