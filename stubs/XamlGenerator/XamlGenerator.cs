// Stand-in for the phone SDK's markup compiler: for each XAML with x:Class, a partial class of the root
// element's type with an internal field per x:Name and InitializeComponent(), which loads the XAML onto it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlGenerator
{
    [Generator]
    public class XamlGenerator : IIncrementalGenerator
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamls = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml")).Combine(context.CompilationProvider);
            context.RegisterSourceOutput(xamls, (output, pair) =>
            {
                XElement root = XElement.Parse(pair.Left.GetText().ToString());
                string cls = (string)root.Attribute(X + "Class");
                if (cls == null)
                {
                    return;
                }
                Compilation compilation = pair.Right;
                // Only the file name goes into the component URI, while the SDK keeps the XAML's
                // path within the project.
                string file = Path.GetFileName(pair.Left.Path);
                var named = root.Descendants().Where(e => e.Attribute(X + "Name") != null)
                    .Select(e => new { Name = e.Attribute(X + "Name").Value, Type = TypeOf(e.Name, compilation) }).ToList();
                var code = new StringBuilder();
                int dot = cls.LastIndexOf('.');
                code.AppendLine("namespace " + cls.Substring(0, dot) + "\n{");
                code.AppendLine("    partial class " + cls.Substring(dot + 1) + " : " + TypeOf(root.Name, compilation) + "\n    {");
                foreach (var n in named)
                {
                    code.AppendLine("        internal " + n.Type + " " + n.Name + ";");
                }
                // The SDK's generated method returns at once after the first load; this one loads
                // the XAML again on each call.
                code.AppendLine("        public void InitializeComponent()\n        {");
                code.AppendLine("            global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"/" + compilation.AssemblyName
                    + ";component/" + file + "\", global::System.UriKind.Relative));");
                foreach (var n in named)
                {
                    code.AppendLine("            " + n.Name + " = (" + n.Type + ")FindName(\"" + n.Name + "\");");
                }
                code.AppendLine("        }\n    }\n}");
                output.AddSource(file + ".g.cs", code.ToString());
            });
        }

        static string TypeOf(XName element, Compilation compilation)
        {
            foreach (string candidate in XamlNamespaces.Of(element.NamespaceName))
            {
                if (compilation.GetTypeByMetadataName(candidate + "." + element.LocalName) != null)
                {
                    return "global::" + candidate + "." + element.LocalName;
                }
            }
            throw new InvalidOperationException("No type for the XAML element " + element);
        }
    }
}
