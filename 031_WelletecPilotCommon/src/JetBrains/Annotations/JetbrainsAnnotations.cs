using System;
using System.Diagnostics;
#pragma warning disable 1591
// ReSharper disable UnusedMember.Global
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable IntroduceOptionalParameters.Global
// ReSharper disable MemberCanBeProtected.Global
// ReSharper disable InconsistentNaming
namespace JetBrains.Annotations
{
    /// <summary>
    /// Razor attribute. Tells the analyzer that the marked class must declare the named attribute;
    /// the base-type rule limits it to attribute classes.
    /// </summary>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class AspRequiredAttributeAttribute : Attribute
    {
        /// <summary>Initializes new instance of AspRequiredAttributeAttribute</summary>
        public AspRequiredAttributeAttribute([NotNull] string attribute)
        {
            Attribute = attribute;
        }

        /// <summary>
        /// Name of the attribute the marked class must carry; callers pass it through the
        /// constructor only.
        /// </summary>
        [NotNull]
        public string Attribute { get; private set; }
    }

    /// <summary>
    /// Razor attribute for a property. The flag says whether constructor references should be
    /// created for its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class AspTypePropertyAttribute : Attribute
    {
        public AspTypePropertyAttribute(bool createConstructorReferences)
        {
            CreateConstructorReferences = createConstructorReferences;
        }

        public bool CreateConstructorReferences { get; private set; }
    }


    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorImportNamespaceAttribute : Attribute
    {
        // @using directive
        public RazorImportNamespaceAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// May be null, since the constructor does not check it.
        /// </summary>
        [CanBeNull]
        public string Name { get; private set; }
    }

    /// <summary>
    /// Razor attribute. Injects a property to a generated Razor page type.
    /// <example>
    /// <code>
    /// [assembly: RazorInjection("MyApplication.IMyService", "Service")]
    /// </code>
    /// </example>
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorInjectionAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are marked not-null, but the constructor stores them without checking.
        /// </summary>
        public RazorInjectionAttribute(string type, string fieldName)
        {
            Type = type;
            FieldName = fieldName;
        }

        [NotNull] public string Type { get; private set; }

        [NotNull] public string FieldName { get; private set; }
    }

    /// <summary>
    /// Razor attribute. Marks a method as a common helper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorHelperCommonAttribute : Attribute
    {
    }

    /// <summary>
    /// Razor attribute. Marks the property that holds the page layout.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorLayoutAttribute : Attribute
    {
    }

    /// <summary>
    /// Razor attribute. Marks a method that writes literal text to the output.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Razor attribute. Indicates that the marked method writes data into the <c>TextWriter</c> object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorWriteMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Razor attribute. Indicates that the marked parameter is a <c>TextWriter</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class RazorWriteMethodParameterAttribute : Attribute
    {
    }

    /// <summary>
    /// Prevents the Member Reordering feature from tossing members of the marked class.
    /// </summary>
    /// <remarks>
    /// The attribute must be mentioned in your member reordering patterns
    /// </remarks>
    [AttributeUsage(AttributeTargets.All)]
    [Conditional("JETBRAINS_ANNOTATIONS")]
    public sealed class NoReorder : Attribute
    {
    }
}
