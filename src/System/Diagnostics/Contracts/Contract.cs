/*
 * Declares the attribute types of System.Diagnostics.Contracts, plus a ContractHelper in
 * System.Runtime.CompilerServices, so code that names them builds. Most of the attributes carry
 * [Conditional("CONTRACTS_FULL")], so applications of them are kept in metadata only when that
 * symbol is defined. ContractClassAttribute is also kept under DEBUG, and
 * ContractReferenceAssemblyAttribute has no condition at all. The helper performs no checking:
 * RaiseContractFailedEvent returns a fixed message and TriggerFailure does nothing.
 */
namespace System.Diagnostics.Contracts {
  using System;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Reflection;
  using System.Runtime.ConstrainedExecution;
  using System.Runtime.CompilerServices;

  #region Attributes

  /// <summary>
  /// Holds no state; Inherited = true lets derived classes and overrides report it through
  /// reflection.
  /// </summary>
  [Conditional("CONTRACTS_FULL")]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
  public sealed class PureAttribute : Attribute {
    public PureAttribute() { }
  }

  /// <summary>
  /// Kept when either DEBUG or CONTRACTS_FULL is defined, since several Conditional attributes
  /// combine as alternatives.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
  [Conditional("DEBUG")]
  [Conditional("CONTRACTS_FULL")]
  public sealed class ContractClassAttribute : Attribute {
    private Type _typeWithContracts;

    public ContractClassAttribute(Type typeContainingContracts) {
      // The stored type is only read back through TypeContainingContracts; nothing here checks it.
      _typeWithContracts = typeContainingContracts;
    }

    public Type TypeContainingContracts { get { return _typeWithContracts; } }
  }

  [Conditional("CONTRACTS_FULL")]
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public sealed class ContractClassForAttribute : Attribute {
    private Type _typeIAmAContractFor;

    public ContractClassForAttribute(Type typeContractsAreFor) {
      // Same pattern as ContractClassAttribute: the type is kept and exposed unchanged.
      _typeIAmAContractFor = typeContractsAreFor;
    }

    public Type TypeContractsAreFor { get { return _typeIAmAContractFor; } }
  }

  [Conditional("CONTRACTS_FULL")]
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
  public sealed class ContractInvariantMethodAttribute : Attribute {
    public ContractInvariantMethodAttribute() { }
  }

  /// <summary>
  /// The only attribute here without a Conditional, so an assembly-level use of it always stays in
  /// metadata.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class ContractReferenceAssemblyAttribute : Attribute {
    public ContractReferenceAssemblyAttribute() { }
  }

  [Conditional("CONTRACTS_FULL")]
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class ContractRuntimeIgnoredAttribute : Attribute {

    public ContractRuntimeIgnoredAttribute() { }
  }

  [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
  [Conditional("CONTRACTS_FULL")]
  public sealed class ContractVerificationAttribute : Attribute {
    private bool _value;

    /// <summary>
    /// Value simply returns this flag; nothing in this code reads it further.
    /// </summary>
    public ContractVerificationAttribute(bool value) {
      _value = value;
    }

    public bool Value { get { return _value; } }
  }

  [AttributeUsage(AttributeTargets.Field)]
  [Conditional("CONTRACTS_FULL")]
  public sealed class ContractPublicPropertyNameAttribute : Attribute {
    private String _publicName;

    /// <summary>
    /// Stores the name as given, null included.
    /// </summary>
    public ContractPublicPropertyNameAttribute(String name) {
      _publicName = name;
    }

    public String Name { get { return _publicName; } }
  }

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  [Conditional("CONTRACTS_FULL")]
  public sealed class ContractArgumentValidatorAttribute : Attribute {
    public ContractArgumentValidatorAttribute() { }
  }


  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  [Conditional("CONTRACTS_FULL")]
  public sealed class ContractAbbreviatorAttribute : Attribute {
    public ContractAbbreviatorAttribute() { }
  }
  
  /// <summary>
  /// AllowMultiple lets several options sit on one target, and AttributeTargets.All allows any
  /// target.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
  [Conditional("CONTRACTS_FULL")]
  public sealed class ContractOptionAttribute : Attribute {
    private String _category;
    private String _setting;
    private bool _enabled;
    private String _value;
    
    /// <summary>
    /// This constructor leaves _value at null.
    /// </summary>
    public ContractOptionAttribute(String category, String setting, bool enabled) {
      _category = category;
      _setting = setting;
      _enabled = enabled;
    }
    
    /// <summary>
    /// This constructor leaves _enabled at false, so Enabled cannot tell a false setting from a
    /// text-valued one.
    /// </summary>
    public ContractOptionAttribute(String category, String setting, String value) {
      _category = category;
      _setting = setting;
      _value = value;
    }
  
    public String Category { get { return _category; } }
    public String Setting { get { return _setting; } }
    public bool Enabled { get { return _enabled; } }
    public String Value { get { return _value; } }
  }
  #endregion

  
} // namespace System.Diagnostics.Contracts


namespace System.Runtime.CompilerServices {
 using System;
 using System.Diagnostics;
 using System.Runtime.CompilerServices;
 using System.Runtime.ConstrainedExecution;
 using System.Diagnostics.CodeAnalysis;
 using System.Diagnostics.Contracts;
 
 /// <summary>
 /// Both methods ignore every argument; the attributes on them affect tooling and analysis, not
 /// what the methods do.
 /// </summary>
 public static class ContractHelper {
  [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
  [DebuggerNonUserCode]
  public static string RaiseContractFailedEvent(ContractFailureKind failureKind, string userMessage, string conditionText, Exception innerException) {
    // Every failure kind, message and condition yields this same text.
    string resultFailureMessage = "Contract failed";
    return resultFailureMessage;
  }

  /// <summary>
  /// The empty body means a reported failure neither throws nor stops execution.
  /// </summary>
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  [DebuggerNonUserCode]
  public static void TriggerFailure(ContractFailureKind kind, string displayMessage, string userMessage, string conditionText, Exception innerException) {
  }
 }
}
