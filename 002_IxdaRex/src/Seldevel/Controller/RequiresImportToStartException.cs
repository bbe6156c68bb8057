/*
 * Exception whose parameterless form takes its message from BuilderResolver; the other constructor
 * wraps an inner exception with a caller-supplied message.
 */
using System;
using IxdaRex;

namespace Seldevel.Controller {

  #region Exceptions
  public class RequiresImportToStartException : Exception {
    public RequiresImportToStartException () : base (
      BuilderResolver.IncreaseConfig(88034))
    {
    }

    public RequiresImportToStartException (string msg, Exception inner) :
      base (msg, inner) {
    }
  }
  #endregion
}
