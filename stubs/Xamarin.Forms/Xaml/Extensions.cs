// Stand-in for Xamarin.Forms.Xaml: LoadFromXaml, which builds a page from its embedded .xaml at run time.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, XElement>> pages = new Dictionary<Assembly, Dictionary<string, XElement>>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            new XamlLoader(view, callingType.Assembly).LoadRoot(FindXaml(callingType));
            return view;
        }

        // The .xaml embedded in the type's assembly whose root x:Class is the type.
        static XElement FindXaml(Type type)
        {
            Dictionary<string, XElement> map;
            lock (pages)
            {
                if (!pages.TryGetValue(type.Assembly, out map))
                {
                    map = new Dictionary<string, XElement>();
                    foreach (var name in type.Assembly.GetManifestResourceNames())
                    {
                        if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                            continue;
                        using (var s = type.Assembly.GetManifestResourceStream(name))
                        {
                            var root = XDocument.Load(s, LoadOptions.SetLineInfo).Root;
                            var cls = (string)root.Attribute(XamlLoader.X + "Class");
                            if (cls != null)
                                map[cls] = root;
                        }
                    }
                    pages[type.Assembly] = map;
                }
            }
            if (!map.TryGetValue(type.FullName, out var xaml))
                throw new XamlParseException($"No embedded .xaml has x:Class=\"{type.FullName}\"");
            return xaml;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}
