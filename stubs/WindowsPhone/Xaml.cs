// Stand-in for Silverlight's XAML runtime, as far as the app's XAML uses it: elements and their
// content, x:Name into the component's names, event handlers hooked to the component's methods,
// attribute text converted to the property's type, attached properties, {StaticResource} from
// the application's resources, {Binding Path[, Converter, ConverterParameter]} against the
// inherited DataContext (refreshed on PropertyChanged), and item templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal class Binding
    {
        public string Path = "";
        public IValueConverter Converter;
        public object ConverterParameter;
    }

    /// <summary>One bound property: set from its path on the target's DataContext.</summary>
    internal class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly Action<object> setter;
        private readonly Type targetType;
        private readonly Binding binding;
        private INotifyPropertyChanged watched;

        public BindingExpression(FrameworkElement target, Action<object> setter, Type targetType, Binding binding)
        {
            this.target = target;
            this.setter = setter;
            this.targetType = targetType;
            this.binding = binding;
        }

        private string[] Parts { get { return binding.Path.Length == 0 || binding.Path == "." ? new string[0] : binding.Path.Split('.'); } }

        public void Apply()
        {
            object value = target.DataContext;
            var observable = value as INotifyPropertyChanged;
            if (!ReferenceEquals(observable, watched))
            {
                if (watched != null) watched.PropertyChanged -= OnPropertyChanged;
                watched = observable;
                if (observable != null) observable.PropertyChanged += OnPropertyChanged;
            }
            foreach (string part in Parts)
            {
                if (value == null) break;
                PropertyInfo property = XamlLoader.PropertyOf(value.GetType(), part);
                value = property == null ? null : property.GetValue(value);
            }
            if (binding.Converter != null)
            {
                try
                {
                    value = binding.Converter.Convert(value, targetType, binding.ConverterParameter, CultureInfo.CurrentCulture);
                }
                catch (Exception)
                {
                    return;
                }
            }
            if (value == null)
            {
                if (!targetType.IsValueType || Nullable.GetUnderlyingType(targetType) != null) setter(null);
                return;
            }
            if (!targetType.IsInstanceOfType(value))
            {
                value = targetType == typeof(string) ? value.ToString() : XamlLoader.ConvertText(value.ToString(), targetType);
                if (value == null) return;
            }
            setter(value);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string[] parts = Parts;
            // Only a change to the first step of the path, or a change with an empty name,
            // refreshes the binding. Changes on objects further along a dotted path go unwatched,
            // whereas Silverlight listens at every step.
            if (!string.IsNullOrEmpty(e.PropertyName) && (parts.Length == 0 || parts[0] != e.PropertyName)) return;
            var dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess()) Apply();
            else dispatcher.BeginInvoke(Apply);
        }
    }

    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] presentationNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows",
            "System.Windows.Media", "System.Windows.Media.Imaging",
        };

        private static XElement Read(string path)
        {
            using (Stream stream = Application.OpenResource(path))
            {
                return stream == null ? null : XDocument.Load(stream).Root;
            }
        }

        /// <summary>The class that the XAML at this path names with x:Class, or null.</summary>
        internal static Type ClassOf(string path)
        {
            XElement root = Read(path);
            XAttribute cls = root == null ? null : root.Attribute(XName.Get("Class", Xaml));
            return cls == null ? null : FindType(cls.Value);
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            XElement root = Read(uri.OriginalString);
            if (root == null) throw new IOException("No XAML at " + uri);
            Populate(component, root, component, component as FrameworkElement);
        }

        /// <summary>Makes an element of a template; it is the name scope of what it holds.</summary>
        internal static object Instantiate(XElement element, object owner)
        {
            return Create(element, owner, null);
        }

        private static object Create(XElement element, object owner, FrameworkElement scope)
        {
            if (element.Name == XName.Get("DataTemplate", Presentation))
            {
                return new DataTemplate(element.Elements().First(), owner);
            }
            Type type = ResolveType(element.Name);
            if (type == typeof(string)) return element.Value;
            object instance = Activator.CreateInstance(type);
            Populate(instance, element, owner, scope ?? instance as FrameworkElement);
            return instance;
        }

        private static void Populate(object instance, XElement element, object owner, FrameworkElement scope)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                string ns = attribute.Name.NamespaceName;
                string local = attribute.Name.LocalName;
                if (local == "Name" && (ns == Xaml || ns.Length == 0))
                {
                    var fe = instance as FrameworkElement;
                    if (fe != null) fe.Name = attribute.Value;
                    if (scope != null) scope.RegisterName(attribute.Value, instance);
                }
                else if (ns.Length > 0 && !ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                {
                    continue;
                }
                else if (local.Contains('.'))
                {
                    string[] parts = local.Split('.');
                    SetAttached(instance, ResolveType(XName.Get(parts[0], ns.Length == 0 ? Presentation : ns)), parts[1], attribute.Value);
                }
                else
                {
                    SetMember(instance, local, attribute.Value, owner);
                }
            }

            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                if (!local.Contains('.'))
                {
                    AddContent(instance, Create(child, owner, scope));
                    continue;
                }
                string[] parts = local.Split('.');
                Type ownerType = ResolveType(XName.Get(parts[0], child.Name.NamespaceName));
                List<XElement> values = child.Elements().ToList();
                if (!ownerType.IsInstanceOfType(instance))
                {
                    SetAttached(instance, ownerType, parts[1], Create(values[0], owner, scope));
                    continue;
                }
                PropertyInfo property = PropertyOf(instance.GetType(), parts[1]);
                object current = property.GetValue(instance);
                if (current is IDictionary)
                {
                    foreach (XElement value in values)
                    {
                        ((IDictionary)current)[value.Attribute(XName.Get("Key", Xaml)).Value] = Create(value, owner, scope);
                    }
                }
                else if (current is IList && !property.CanWrite)
                {
                    foreach (XElement value in values) ((IList)current).Add(Create(value, owner, scope));
                }
                else
                {
                    object value = Create(values[0], owner, scope);
                    property.SetValue(instance, value);
                    if (instance is UIElement && value is UIElement) ((UIElement)value).VisualParent = (UIElement)instance;
                }
            }

            if (!element.HasElements && element.Value.Trim().Length > 0)
            {
                if (instance is TextBlock) ((TextBlock)instance).Text = element.Value.Trim();
                else if (instance is ContentControl) ((ContentControl)instance).Content = element.Value.Trim();
            }
        }

        private static void AddContent(object instance, object child)
        {
            if (instance is Panel) ((Panel)instance).Children.Add((UIElement)child);
            else if (instance is ItemsControl) ((ItemsControl)instance).Items.Add(child);
            else if (instance is Border) ((Border)instance).Child = (UIElement)child;
            else if (instance is ContentControl) ((ContentControl)instance).Content = child;
            else if (instance is UserControl) ((UserControl)instance).Content = (UIElement)child;
            else throw new InvalidOperationException(instance.GetType().Name + " takes no content");
        }

        private static void SetMember(object instance, string name, string text, object owner)
        {
            EventInfo evt = instance.GetType().GetEvent(name);
            if (evt != null)
            {
                MethodInfo method = owner.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null) throw new MissingMethodException(owner.GetType().FullName, text);
                evt.AddEventHandler(instance, Delegate.CreateDelegate(evt.EventHandlerType, owner, method));
                return;
            }
            PropertyInfo property = PropertyOf(instance.GetType(), name);
            // An attribute that names no writable public property is silently skipped here,
            // whereas Silverlight's XAML parser reports an unknown or read-only member as an
            // error.
            if (property == null || !property.CanWrite) return;
            SetValue(instance, property.PropertyType, v => property.SetValue(instance, v), text);
        }

        private static void SetAttached(object instance, Type ownerType, string name, object value)
        {
            MethodInfo set = ownerType.GetMethod("Set" + name, BindingFlags.Static | BindingFlags.Public);
            if (set == null) return;
            Action<object> setter = v => set.Invoke(null, new[] { instance, v });
            if (value is string) SetValue(instance, set.GetParameters()[1].ParameterType, setter, (string)value);
            else setter(value);
        }

        private static void SetValue(object instance, Type type, Action<object> setter, string text)
        {
            if (text.StartsWith("{Binding", StringComparison.Ordinal))
            {
                ((FrameworkElement)instance).AddBinding(new BindingExpression((FrameworkElement)instance, setter, type, ParseBinding(text)));
                return;
            }
            object value = text.StartsWith("{StaticResource ", StringComparison.Ordinal) ? StaticResource(text) : ConvertText(text, type);
            if (value != null) setter(value);
        }

        private static object StaticResource(string text)
        {
            string key = text.Substring("{StaticResource ".Length).TrimEnd('}').Trim();
            // Only the application's resources are searched. Silverlight looks through the
            // element's and the page's resources before the application's. A key that is missing
            // throws KeyNotFoundException from the dictionary.
            return Application.Current.Resources[key];
        }

        private static Binding ParseBinding(string text)
        {
            var binding = new Binding();
            string inner = text.Substring("{Binding".Length, text.Length - "{Binding".Length - 1).Trim();
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < inner.Length; i++)
            {
                if (inner[i] == '{') depth++;
                else if (inner[i] == '}') depth--;
                else if (inner[i] == ',' && depth == 0)
                {
                    parts.Add(inner.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(inner.Substring(start));
            foreach (string raw in parts.Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                int eq = raw.IndexOf('=');
                string key = eq < 0 ? "Path" : raw.Substring(0, eq).Trim();
                string value = eq < 0 ? raw : raw.Substring(eq + 1).Trim();
                // Only Path, Converter and ConverterParameter are read, and any other setting such
                // as Mode is dropped. So no binding here writes back to its source, unlike a
                // Silverlight TwoWay binding. The converter is looked up only with
                // {StaticResource}.
                if (key == "Path") binding.Path = value;
                else if (key == "Converter") binding.Converter = (IValueConverter)StaticResource(value);
                else if (key == "ConverterParameter") binding.ConverterParameter = value;
            }
            return binding;
        }

        internal static object ConvertText(string text, Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            var inv = CultureInfo.InvariantCulture;
            try
            {
                if (plain == typeof(string) || plain == typeof(object)) return text;
                if (plain.IsEnum) return Enum.Parse(plain, text, true);
                if (plain == typeof(bool)) return bool.Parse(text);
                if (plain == typeof(int)) return int.Parse(text, inv);
                if (plain == typeof(double)) return double.Parse(text, inv);
                if (plain == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                // The text is ignored, so every brush set from XAML is a default SolidColorBrush,
                // while Silverlight parses the named or hex color.
                if (typeof(Brush).IsAssignableFrom(plain)) return new SolidColorBrush();
                if (typeof(ImageSource).IsAssignableFrom(plain)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            catch (FormatException)
            {
            }
            // A type not listed above, or text that throws a FormatException, gives null and the
            // property is left unset. Silverlight's parser reports both as errors.
            return null;
        }

        internal static PropertyInfo PropertyOf(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            if (ns == Presentation || ns.Length == 0)
            {
                Assembly platform = typeof(UIElement).Assembly;
                foreach (string candidate in presentationNamespaces)
                {
                    Type type = platform.GetType(candidate + "." + name.LocalName);
                    if (type != null) return type;
                }
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = ns.Substring("clr-namespace:".Length).Split(';')[0];
                Type type = FindType(clr + "." + name.LocalName);
                if (type != null) return type;
            }
            throw new InvalidOperationException("Unknown XAML type " + name);
        }

        private static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null) return type;
            }
            return null;
        }
    }
}
