// Stand-in for Xamarin.Forms: the Xaml attributes and markup-extension interfaces that code names.
using System;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions { Compile = 1 << 1 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is discarded in this stub, while Xamarin.Forms keeps it in a
        /// XamlCompilationOptions property.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }
}

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
