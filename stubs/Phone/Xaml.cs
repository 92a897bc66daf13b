// Stand-in for the phone's XAML reader (Application.LoadComponent): builds the tree that an embedded XAML
// resource describes onto its component. What it can't map throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace Phone
{
    static class Xaml
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        // A resource of the assembly by its path, matched case-insensitively as on the phone.
        internal static XElement Read(Assembly assembly, string path)
        {
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path.TrimStart('/'), StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                return null;
            }
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                return XElement.Load(stream);
            }
        }

        internal static Type ClassOf(Assembly assembly, string path)
        {
            XElement root = Read(assembly, path);
            return root == null ? null : assembly.GetType((string)root.Attribute(X + "Class"));
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + ";component/".Length);
            var element = component as FrameworkElement;
            Fill(component, Read(component.GetType().Assembly, path), component, element != null ? element.NameScope : new Dictionary<string, object>());
        }

        static void Fill(object target, XElement element, object root, Dictionary<string, object> scope)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name != X + "Class"))
            {
                if (attribute.Name == X + "Name")
                {
                    scope[attribute.Value] = target;
                    continue;
                }
                EventInfo e = type.GetEvent(attribute.Name.LocalName);
                if (e != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, root, handler));
                    continue;
                }
                // An attached property written as an attribute, such as Grid.Row, finds no
                // property here and throws, while XAML sets it through its owner type.
                PropertyInfo property = type.GetProperty(attribute.Name.LocalName);
                if (property == null)
                {
                    throw new InvalidOperationException("No property " + attribute.Name + " on " + type);
                }
                property.SetValue(target, Convert(attribute.Value, property.PropertyType));
            }
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot > 0)
                {
                    // The owner type before the dot is ignored and the name is looked up on the
                    // target, while XAML resolves it on the owner.
                    PropertyInfo property = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                    foreach (XElement value in child.Elements())
                    {
                        Put(target, property, Create(value, root, scope));
                    }
                }
                else
                {
                    var content = type.GetCustomAttribute<ContentPropertyAttribute>(true);
                    if (content == null)
                    {
                        throw new InvalidOperationException(type + " takes no content");
                    }
                    Put(target, type.GetProperty(content.Name), Create(child, root, scope));
                }
            }
        }

        static object Create(XElement element, object root, Dictionary<string, object> scope)
        {
            Assembly[] assemblies = { root.GetType().Assembly, typeof(Xaml).Assembly };
            Type type = XamlNamespaces.Of(element.Name.NamespaceName)
                .SelectMany(ns => assemblies.Select(a => a.GetType(ns + "." + element.Name.LocalName))).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new InvalidOperationException("No type for the XAML element " + element.Name);
            }
            object created = Activator.CreateInstance(type);
            Fill(created, element, root, scope);
            return created;
        }

        static void Put(object target, PropertyInfo property, object value)
        {
            var list = property.GetValue(target) as IList;
            if (list != null)
            {
                list.Add(value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }

        // A value written as text, converted to the property's type as XAML converts it.
        internal static object Convert(string value, Type type)
        {
            if (type.IsAssignableFrom(typeof(string)))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(Uri))
            {
                return new Uri(value, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Color))
            {
                // A six-digit #RRGGBB comes out with alpha 0 here, while XAML makes it opaque;
                // named colours such as Red throw here, while XAML accepts them.
                uint argb = uint.Parse(value.TrimStart('#'), NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            // A markup extension such as {Binding} or {StaticResource} reaches this conversion as
            // literal text, while XAML evaluates it.
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
