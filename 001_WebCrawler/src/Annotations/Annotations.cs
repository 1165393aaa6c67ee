/*
 * Declares attribute types that have no behaviour of their own: they only mark parameters,
 * properties, fields and types for whatever reads them through reflection or analysis. Three of
 * them record a value, each exposed as a read-only property: ValueProviderAttribute a name,
 * LocalizationRequiredAttribute a flag and BaseTypeRequiredAttribute a type.
 */
using System;

namespace WebCrawler.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class StructuredMessageTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// AllowMultiple lets one member carry several provider names, one attribute instance per name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = true)]
    public sealed class ValueProviderAttribute : Attribute
    {
        public ValueProviderAttribute([NotNull] string name)
        {
            Name = name;
        }
            
        [NotNull] public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Using the attribute without arguments chains to the bool constructor, so Required is
        /// true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true)
        { }
            
        public LocalizationRequiredAttribute(bool required) =>
            Required = required;

        public bool Required { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute([NotNull] Type baseType) => BaseType = baseType;
            
        [NotNull] public Type BaseType { get; }
    }
}
