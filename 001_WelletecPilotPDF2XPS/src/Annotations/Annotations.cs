/*
 * Declares attribute types that only carry metadata and run no logic of their own; the warning for
 * missing XML doc comments is switched off here and restored at the end. Most of them are empty
 * markers. The few with data keep their constructor arguments in properties with private setters,
 * so the values are fixed once the attribute is built. The exception is the Macro attribute, whose
 * properties are set through named arguments.
 */
#pragma warning disable 1591

namespace Welletec.Pilot.PDF2XPS.Annotations
{
  using System;
  using JetBrains.Annotations;

  [AttributeUsage(
    AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
  public sealed class ImplicitNotNullAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class InvokerParameterNameAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class LocalizationRequiredAttribute : Attribute
  {
    /// <summary>
    /// Chains to the bool constructor with true, so a bare LocalizationRequired attribute reports
    /// Required as true.
    /// </summary>
    public LocalizationRequiredAttribute() : this(true) { }

    public LocalizationRequiredAttribute(bool required) { Required = required; }

    public bool Required { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
  public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

  /// <summary>
  /// The attribute is applied to its own declaration, with Attribute as the base type it records.
  /// </summary>
  [BaseTypeRequired(typeof(Attribute))]
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    public BaseTypeRequiredAttribute([NotNull] Type baseType) { BaseType = baseType; }

    [NotNull]
    public Type BaseType { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class InstantHandleAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class PureAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class PathReferenceAttribute : Attribute
  {
    /// <summary>
    /// With this constructor BasePath stays null, which is why the property is marked CanBeNull.
    /// </summary>
    public PathReferenceAttribute() { }

    public PathReferenceAttribute([PathReference] [NotNull] string basePath) { BasePath = basePath; }

    [CanBeNull]
    public string BasePath { get; private set; }
  }

  [AttributeUsage(AttributeTargets.Method)]
  public sealed class SourceTemplateAttribute : Attribute { }

  /// <summary>
  /// AllowMultiple lets one method or parameter carry several of these, each setting Expression,
  /// Editable and Target through named arguments.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
  public sealed class MacroAttribute : Attribute
  {
    public string Expression { get; set; }

    public int Editable { get; set; }

    public string Target { get; set; }
  }
}

#pragma warning restore 1591
