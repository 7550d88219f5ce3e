/*
 * Provides an obsolete ContractHelper under System.Diagnostics.Contracts.Internal. Its two methods
 * forward every argument unchanged to the ContractHelper in System.Runtime.CompilerServices, so
 * both names behave alike: a fixed failure message, and no action on failure.
 */
namespace System.Diagnostics.Contracts.Internal{
  using System;
  using System.Runtime.ConstrainedExecution;
  using System.Diagnostics.CodeAnalysis;

  // Super-simple wrapper for hooks to call.  
  [Obsolete("Use the ContractHelper class in the System.Runtime.CompilerServices namespace instead.")]
  public static class ContractHelper
  {
    [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
    [DebuggerNonUserCode]
    public static string RaiseContractFailedEvent(ContractFailureKind failureKind, string userMessage, string conditionText, Exception innerException)
    {
      // Yields the other helper's result, which is its fixed "Contract failed" text.
      return System.Runtime.CompilerServices.ContractHelper.RaiseContractFailedEvent(failureKind, userMessage, conditionText, innerException);
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerNonUserCode]
    public static void TriggerFailure(ContractFailureKind kind, String displayMessage, String userMessage, String conditionText, Exception innerException)
    {
      // Forwards to an empty method, so this call has no effect.
      System.Runtime.CompilerServices.ContractHelper.TriggerFailure(kind, displayMessage, userMessage, conditionText, innerException);
    }
  }   
}
