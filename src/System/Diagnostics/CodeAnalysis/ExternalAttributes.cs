/*
 * Declares internal copies of the nullable-analysis attributes that the C# compiler recognizes by
 * namespace and name, along with two Json.NET-namespaced attributes. Each class only stores the
 * flag or value passed to its constructor and has no behaviour of its own.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// AllowMultiple = true lets the attribute be stacked on one target, unlike the single-use
    /// NotNullWhen below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
        AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
    internal sealed class NotNullAttribute : Attribute
    { }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        /// <summary>
        /// The compiler reads this constructor argument as the bool return value for which the
        /// annotated parameter is known to be non-null.
        /// </summary>
        public NotNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;
        public bool ReturnValue { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class MaybeNullAttribute : Attribute
    { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = false)]
    internal sealed class AllowNullAttribute : Attribute
    { }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal class DoesNotReturnIfAttribute : Attribute
    {
        /// <summary>
        /// A call is treated as not returning when the annotated argument equals this value; this
        /// class, unlike the others here, is not sealed.
        /// </summary>
        public DoesNotReturnIfAttribute(bool parameterValue) => ParameterValue = parameterValue;
        public bool ParameterValue { get; }
    }
}

namespace Newtonsoft.Json
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    internal sealed class JsonArrayAttribute : JsonContainerAttribute
    {
        private bool _allowNullItems;
        public bool AllowNullItems { get => _allowNullItems; set => _allowNullItems = value; }
        public JsonArrayAttribute() : base() { }
        /// <summary>
        /// AllowNullItems defaults to false; the id constructor never sets it, so only this
        /// overload or the property setter makes it true.
        /// </summary>
        public JsonArrayAttribute(bool allowNullItems) : base() => _allowNullItems = allowNullItems;
        public JsonArrayAttribute(string id) : base(id) { }
    }

    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
    internal sealed class JsonConstructorAttribute : System.Attribute
    {
        public JsonConstructorAttribute() : base() { }
    }
}
