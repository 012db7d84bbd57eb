using System;

namespace MiroNor.Common.Annotations
{
    /// <summary>The marked element can never be null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>The marked element may be null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute { }

    /// <summary>The items of the marked collection are never null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemNotNullAttribute : Attribute { }

    /// <summary>The items of the marked collection (or the result of the marked task) may be null.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ItemCanBeNullAttribute : Attribute { }

    /// <summary>The marked method has no observable side effects.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute { }

    /// <summary>The delegate or enumerable argument is used only while the method runs.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>The enumerable argument is not enumerated by the method.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class NoEnumerationAttribute : Attribute { }

    /// <summary>The method returns a lazy sequence built on its argument.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LinqTunnelAttribute : Attribute { }

    /// <summary>The method raises PropertyChanged for the property named by its argument.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute { }

    /// <summary>The named parameter is a composite format string.</summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Takes the name of the format parameter, not the format string itself.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Set once by the constructor.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    /// <summary>The relation between the inputs and the output of a method.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        /// <summary>
        /// The same as passing false for forceFullStates.
        /// </summary>
        public ContractAnnotationAttribute(string contract) : this(contract, false) { }

        /// <summary>
        /// AllowMultiple lets several contracts sit on one method.
        /// </summary>
        public ContractAnnotationAttribute(string contract, bool forceFullStates)
        {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        public string Contract { get; private set; }
        public bool ForceFullStates { get; private set; }
    }

    /// <summary>The marked element is used by reflection or by an outside caller.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class UsedImplicitlyAttribute : Attribute { }

    /// <summary>The marked element is public API and may be unused here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PublicAPIAttribute : Attribute
    {
        /// <summary>
        /// With this constructor, Comment stays null.
        /// </summary>
        public PublicAPIAttribute() { }

        public PublicAPIAttribute(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; private set; }
    }

    /// <summary>A note on a refactoring worth doing here.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class RefactorIdeaAttribute : Attribute
    {
        /// <summary>
        /// The description may span several strings. With no argument, Description is an empty
        /// array, not null.
        /// </summary>
        public RefactorIdeaAttribute(params string[] description)
        {
            Description = description;
        }

        /// <summary>
        /// Unlike the other properties, this one has a public setter, so it can also be given as a
        /// named argument where the attribute is applied.
        /// </summary>
        public string[] Description { get; set; }
    }

    /// <summary>A note on the risk of refactoring the marked element.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class RefactorRiskAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one element carry several risk notes.
        /// </summary>
        public RefactorRiskAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }
    }
}
