// Stand-in of the phone platform: the XAML reader behind Application.LoadComponent and DataTemplate,
// and {Binding}. Elements become objects, attributes set properties or hook the component's
// methods to events, x:Name registers for FindName, {StaticResource} and {Binding} are resolved.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class XamlLoader
    {
        public const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public class Context
        {
            public Context(object component) { Component = component; }
            public readonly object Component;
            public readonly Dictionary<string, object> Names = new Dictionary<string, object>();
        }

        /// <summary>Reads "/Assembly;component/Path.xaml", or "/Path.xaml" in the given assembly.</summary>
        public static XElement Read(string uri, Assembly defaultAssembly)
        {
            string path = uri.TrimStart('/');
            Assembly assembly = defaultAssembly;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                string name = path.Substring(0, component);
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
                path = path.Substring(component + ";component/".Length);
            }
            var stream = assembly == null ? null : assembly.GetManifestResourceStream(path);
            if (stream == null) throw new InvalidOperationException("No XAML resource " + uri);
            using (stream) return XElement.Load(stream);
        }

        public static void Load(object component, XElement root)
        {
            var context = new Context(component);
            Fill(component, root, context, null);
            var element = component as FrameworkElement;
            if (element != null)
                foreach (var name in context.Names) element.NameScope[name.Key] = name.Value;
        }

        public static object Create(XElement xml, Context context, FrameworkElement parent)
        {
            Type type = ResolveType(xml.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate { Xaml = xml.Elements().First(), Component = context.Component };
            object created = Activator.CreateInstance(type);
            var element = created as FrameworkElement;
            if (element != null && parent != null) element.Parent = parent;
            Fill(created, xml, context, element ?? parent);
            return created;
        }

        /// <summary>The namespaces the default xmlns maps to: this stand-in's System.Windows.*.</summary>
        private static readonly string[] PresentationNamespaces = typeof(XamlLoader).Assembly.GetTypes()
            .Select(t => t.Namespace).Where(n => n != null && n.StartsWith("System.Windows")).Distinct().ToArray();

        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> namespaces;
            if (ns == Presentation)
                namespaces = PresentationNamespaces;
            else if (ns.StartsWith("clr-namespace:"))
                namespaces = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            else
                throw new InvalidOperationException("Unknown XAML namespace " + ns);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var n in namespaces)
                {
                    var type = assembly.GetType(n + "." + name.LocalName);
                    if (type != null) return type;
                }
            return null;
        }

        private static void Fill(object target, XElement xml, Context context, FrameworkElement owner)
        {
            var element = target as FrameworkElement;
            var self = element ?? owner;
            foreach (var attribute in xml.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                if (attribute.Name.NamespaceName == X || attribute.Name.LocalName == "Name")
                {
                    if (attribute.Name.LocalName == "Name")
                    {
                        context.Names[attribute.Value] = target;
                        if (element != null) element.Name = attribute.Value;
                    }
                    continue;
                }
                string local = attribute.Name.LocalName;
                if (local.Contains('.')) continue; // attached properties the stand-in does not keep (Grid.Column, SystemTray.IsVisible)
                var ev = target.GetType().GetEvent(local);
                if (ev != null)
                {
                    var method = context.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, context.Component, method));
                    continue;
                }
                var property = target.GetType().GetProperty(local);
                if (property == null) throw new InvalidOperationException(target.GetType().Name + " has no property " + local);
                SetValue(target, property, attribute.Value, self);
            }
            foreach (var child in xml.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(target, Create(child, context, self), child);
                    continue;
                }
                Type ownerType = ResolveType(XName.Get(local.Substring(0, dot), child.Name.NamespaceName));
                string propertyName = local.Substring(dot + 1);
                var values = child.Elements().Select(e => new { Xml = e, Value = Create(e, context, self) }).ToList();
                if (!ownerType.IsAssignableFrom(target.GetType()))
                {
                    // An attached property element, such as ContextMenuService.ContextMenu.
                    ownerType.GetMethod("Set" + propertyName).Invoke(null, new[] { target, values[0].Value });
                    continue;
                }
                var property = target.GetType().GetProperty(propertyName);
                var current = property.GetValue(target);
                if (current is IDictionary || current is IList)
                    foreach (var value in values) AddContent(current, value.Value, value.Xml);
                else
                    property.SetValue(target, values[0].Value);
            }
        }

        private static void AddContent(object target, object child, XElement xml)
        {
            var key = xml.Attribute(XName.Get("Key", X));
            if (target is IDictionary) ((IDictionary)target)[key.Value] = child;
            else if (target is Controls.Panel) ((Controls.Panel)target).Children.Add((UIElement)child);
            else if (target is Controls.ItemsControl) ((Controls.ItemsControl)target).Items.Add(child);
            else if (target is Controls.Border) ((Controls.Border)target).Child = (UIElement)child;
            else if (target is Controls.Primitives.Popup) ((Controls.Primitives.Popup)target).Child = (UIElement)child;
            else if (target is Controls.ContentControl) ((Controls.ContentControl)target).Content = child;
            else if (target is IList) ((IList)target).Add(child);
            else throw new InvalidOperationException(target.GetType().Name + " takes no content");
        }

        private static void SetValue(object target, PropertyInfo property, string text, FrameworkElement owner)
        {
            if (!text.StartsWith("{"))
            {
                property.SetValue(target, ConvertText(text, property.PropertyType));
                return;
            }
            var markup = ParseMarkup(text, owner);
            var binding = markup as BindingExpression;
            if (binding == null)
            {
                property.SetValue(target, markup);
                return;
            }
            binding.Target = target;
            binding.Property = property;
            binding.Owner = owner;
            owner.Bindings.Add(binding);
            binding.Update();
        }

        /// <summary>{StaticResource Key} gives the resource; {Binding Path, Converter={StaticResource Key}} a binding.</summary>
        private static object ParseMarkup(string text, FrameworkElement owner)
        {
            string body = text.Substring(1, text.Length - 2).Trim();
            int space = body.IndexOf(' ');
            string kind = space < 0 ? body : body.Substring(0, space);
            var args = new List<string>();
            int depth = 0, start = kind.Length;
            for (int i = kind.Length; i <= body.Length; i++)
            {
                if (i == body.Length || (body[i] == ',' && depth == 0))
                {
                    if (body.Substring(start, i - start).Trim().Length > 0) args.Add(body.Substring(start, i - start).Trim());
                    start = i + 1;
                }
                else if (body[i] == '{') depth++;
                else if (body[i] == '}') depth--;
            }
            if (kind == "StaticResource")
            {
                // An element looks in its own and its parents' resources, then the application's.
                object found = null;
                if (owner != null) found = owner.FindResource(args[0]);
                else if (Application.Current != null) Application.Current.Resources.TryGetValue(args[0], out found);
                if (found == null) throw new InvalidOperationException("No resource " + args[0]);
                return found;
            }
            if (kind != "Binding") throw new InvalidOperationException("Unknown markup " + text);
            var binding = new BindingExpression();
            foreach (var arg in args)
            {
                int eq = arg.IndexOf('=');
                string name = eq < 0 ? "Path" : arg.Substring(0, eq).Trim();
                string value = eq < 0 ? arg : arg.Substring(eq + 1).Trim();
                // Only Path and Converter are kept; any other setting, such as Mode,
                // ConverterParameter or ElementName, is dropped without an error, where the
                // platform applies it.
                if (name == "Path") binding.Path = value;
                else if (name == "Converter") binding.Converter = (IValueConverter)ParseMarkup(value, owner);
            }
            return binding;
        }

        /// <summary>Attribute text as the property's type: numbers, flags, enums, thickness, colours, brushes, pictures.</summary>
        public static object ConvertText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(double) && text == "Auto") return double.NaN;
            if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                var n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Color))
            {
                if (!text.StartsWith("#")) return typeof(Colors).GetProperty(text).GetValue(null);
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                if (text.Length == 7) argb |= 0xFF000000;
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            if (type == typeof(Brush)) return new SolidColorBrush((Color)ConvertText(text, typeof(Color)));
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(FontFamily)) return new FontFamily(text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            // Auto and * become GridLength(1), and text such as 2* becomes GridLength(2), built
            // from the number alone with no Auto or Star unit; the platform keeps the unit.
            if (type == typeof(Controls.GridLength))
                return new Controls.GridLength(text == "Auto" || text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture));
            throw new InvalidOperationException("Cannot convert \"" + text + "\" to " + type.Name);
        }
    }

    /// <summary>A {Binding}: the value at Path of the owner's DataContext, through the converter, kept up to date.</summary>
    internal class BindingExpression
    {
        public string Path = "";
        public IValueConverter Converter;
        public object Target;
        public PropertyInfo Property;
        public FrameworkElement Owner;
        private INotifyPropertyChanged watched;

        public void Update()
        {
            if (watched != null) watched.PropertyChanged -= SourceChanged;
            watched = null;
            object value = Owner.DataContext;
            string[] parts = Path.Length == 0 ? new string[0] : Path.Split('.');
            foreach (var part in parts)
            {
                if (value == null) break;
                // Only the object holding the last path part is watched, so replacing an object
                // earlier in the path leaves the target stale; the platform listens at each step
                // of the path.
                if (value is INotifyPropertyChanged && part == parts.Last())
                {
                    watched = (INotifyPropertyChanged)value;
                    watched.PropertyChanged += SourceChanged;
                }
                var property = value.GetType().GetProperty(part);
                value = property == null ? null : property.GetValue(value);
            }
            // The converter always gets a null parameter, where the platform passes the binding's
            // ConverterParameter.
            if (Converter != null) value = Converter.Convert(value, Property.PropertyType, null, CultureInfo.CurrentCulture);
            if (value == null && Property.PropertyType.IsValueType) return;
            if (value != null && !Property.PropertyType.IsInstanceOfType(value))
                value = Property.PropertyType == typeof(string) ? value.ToString() : XamlLoader.ConvertText(value.ToString(), Property.PropertyType);
            // Values flow only from source to target; unlike a TwoWay binding on the platform,
            // changes made to the target property are never written back.
            Property.SetValue(Target, value);
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an exact match on the last path part refreshes the target; the platform also
            // treats a null or empty PropertyName as a change to every property.
            if (e.PropertyName == Path.Split('.').Last()) Update();
        }
    }
}
