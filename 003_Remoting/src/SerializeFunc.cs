/*
 * Defines the delegate type for callbacks that turn any object into a byte array.
 */
using System;

namespace Remoting
{
  public delegate byte[] SerializeFunc( Object obj );
}
