// Stand-in for the Windows Phone 7.1 / Silverlight runtime's XAML reader (Application.LoadComponent): reads the
// embedded .xaml and builds the element tree onto the component: xmlns → types, attribute values converted to
// the property types, attached properties, property elements, content properties, x:Name, x:Key resources,
// event attributes hooked to the component's methods, {StaticResource}, {Binding}, {TemplateBinding},
// templates kept as XML and built per use, styles and visual state groups. Also the built-in phone theme resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    /// <summary>
    /// This exception carries only a message and an inner exception. The runtime's class also has
    /// LineNumber and LinePosition properties, so here the position appears only inside the message
    /// text.
    /// </summary>
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception inner) : base(message, inner) { }
    }

    public static class XamlReader
    {
        /// <summary>Builds the object described by a XAML string.</summary>
        public static object Load(string xaml)
        {
            var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            var ctx = new XamlReaderCore.Ctx { Assembly = Application.AppAssembly };
            return XamlReaderCore.Build(doc.Root, ctx, null);
        }
    }

    /// <summary>A template's XML, built anew per use.</summary>
    internal sealed class DeferredXaml
    {
        internal XElement Element;
        internal XamlReaderCore.Ctx Definition;

        internal DependencyObject Instantiate(DependencyObject templatedParent)
        {
            var ctx = new XamlReaderCore.Ctx
            {
                Component = Definition.Component,
                Assembly = Definition.Assembly,
                TemplatedParent = templatedParent,
                OuterResources = Definition.ResourceChain(),
            };
            var obj = XamlReaderCore.Build(Element, ctx, null) as DependencyObject;
            if (templatedParent is Control c) c.templateCreated = ctx.Created;
            foreach (var o in ctx.Created)
                if (o is ContentPresenter cp) cp.AttachToTemplatedParent();
            return obj;
        }
    }

    internal static class XamlReaderCore
    {
        internal const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] presentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Documents",
            "System.Windows.Navigation", "System.Windows.Data", "System.Windows.Input",
        };
        static readonly Dictionary<XName, Type> typeCache = new Dictionary<XName, Type>();

        internal sealed class Ctx
        {
            internal object Component;
            internal Assembly Assembly;
            internal FrameworkElement ScopeRoot;
            internal DependencyObject TemplatedParent;
            internal readonly List<object> Stack = new List<object>();      // objects being built, outermost first
            internal List<object> OuterResources = new List<object>();       // resource owners around a template's definition
            internal readonly List<object> Created = new List<object>();

            /// <summary>Resource owners visible here, innermost first.</summary>
            internal List<object> ResourceChain()
            {
                var l = new List<object>();
                for (int i = Stack.Count - 1; i >= 0; i--) l.Add(Stack[i]);
                l.AddRange(OuterResources);
                return l;
            }

            internal FrameworkElement Anchor()
            {
                for (int i = Stack.Count - 1; i >= 0; i--) if (Stack[i] is FrameworkElement fe) return fe;
                return ScopeRoot;
            }
        }

        // ------------------------------------------------------------ entry points

        internal static void LoadComponent(object component, Uri uri)
        {
            var (asm, path) = Application.ResolveResource(uri, component?.GetType().Assembly);
            using var s = Application.OpenResource(uri, component?.GetType().Assembly)
                ?? throw new XamlParseException("No XAML resource " + path + " in " + asm?.GetName().Name);
            var doc = XDocument.Load(s, LoadOptions.SetLineInfo);
            var ctx = new Ctx { Component = component, Assembly = asm, ScopeRoot = component as FrameworkElement };
            try { Build(doc.Root, ctx, component); }
            catch (XamlParseException) { throw; }
            catch (Exception ex) { throw new XamlParseException(path + ": " + ex.Message, ex); }
        }

        internal static void LoadDictionary(ResourceDictionary rd, Uri uri)
        {
            var (asm, path) = Application.ResolveResource(uri, null);
            using var s = Application.OpenResource(uri, null) ?? throw new XamlParseException("No XAML resource " + path);
            var doc = XDocument.Load(s, LoadOptions.SetLineInfo);
            Build(doc.Root, new Ctx { Assembly = asm, Component = Application.Current }, rd);
        }

        internal static string ReadClassName(Stream s) => (string)XDocument.Load(s).Root.Attribute(XName.Get("Class", XamlNs));

        internal static DataTemplate TextTemplate(string path)
        {
            var el = new XElement(XName.Get("TextBlock", PresentationNs), new XAttribute("Text", "{Binding " + path + "}"));
            return new DataTemplate { Content = new DeferredXaml { Element = el, Definition = new Ctx { Assembly = typeof(XamlReaderCore).Assembly } } };
        }

        internal static DependencyProperty ResolveSetterProperty(Type target, string name)
        {
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            return target == null ? null : DependencyProperty.Lookup(target, name);
        }

        // ------------------------------------------------------------ types

        internal static Type FindType(string fullName)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(fullName);
                if (t != null) return t;
            }
            return null;
        }

        internal static Type ResolveType(XName name, Ctx ctx)
        {
            lock (typeCache) if (typeCache.TryGetValue(name, out var cached)) return cached;
            Type t = null;
            string ns = name.NamespaceName, local = name.LocalName;
            var phone = typeof(XamlReaderCore).Assembly;
            // Elements with no namespace are resolved as presentation types, so markup without a
            // default xmlns loads here. The runtime's XamlReader.Load rejects content that
            // declares no default namespace.
            if (ns == PresentationNs || ns == "")
            {
                foreach (var n in presentationNamespaces) if ((t = phone.GetType(n + "." + local)) != null) break;
            }
            else if (ns == XamlNs)
            {
                t = local switch { "String" => typeof(string), "Double" => typeof(double), "Int32" => typeof(int), "Boolean" => typeof(bool), "Object" => typeof(object), _ => null };
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string spec = ns.Substring("clr-namespace:".Length);
                string clrNs = spec, asmName = null;
                int semi = spec.IndexOf(';');
                if (semi >= 0)
                {
                    clrNs = spec.Substring(0, semi);
                    int a = spec.IndexOf("assembly=", semi, StringComparison.Ordinal);
                    if (a >= 0) asmName = spec.Substring(a + "assembly=".Length).Trim();
                }
                string full = clrNs + "." + local;
                var asm = asmName != null ? Application.FindAssembly(asmName) : ctx?.Assembly;
                t = asm?.GetType(full) ?? phone.GetType(full) ?? FindType(full);
            }
            lock (typeCache) typeCache[name] = t;
            return t;
        }

        static Type ResolveTypeName(string qualified, XElement scope, Ctx ctx)
        {
            qualified = qualified.Trim();
            if (qualified.StartsWith("{x:Type", StringComparison.Ordinal)) qualified = qualified.Substring(7).TrimEnd('}').Trim();
            int colon = qualified.IndexOf(':');
            XNamespace ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            return ResolveType((ns ?? XNamespace.None) + qualified.Substring(colon + 1), ctx);
        }

        // ------------------------------------------------------------ building

        static bool IsIgnorableNs(string ns) => ns == "http://schemas.microsoft.com/expression/blend/2008" || ns == "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>Builds <paramref name="el"/>; when <paramref name="existing"/> is given, fills that object instead of creating one.</summary>
        internal static object Build(XElement el, Ctx ctx, object existing)
        {
            var type = existing?.GetType() ?? ResolveType(el.Name, ctx)
                ?? throw new XamlParseException("Unknown element type " + el.Name + " (line " + Line(el) + ")");

            if (existing == null && typeof(FrameworkTemplate).IsAssignableFrom(type))
                return BuildTemplate(el, type, ctx);

            object obj = existing;
            if (obj == null)
            {
                if (type == typeof(string) || type.IsPrimitive) return XamlValues.ConvertString(el.Value, type);
                obj = Activator.CreateInstance(type);
            }
            ctx.Created.Add(obj);
            if (obj is FrameworkElement fe)
            {
                if (ctx.ScopeRoot == null) ctx.ScopeRoot = fe;
                fe.scopeRoot = ctx.ScopeRoot;
                if (ctx.TemplatedParent != null) fe.templatedParent = ctx.TemplatedParent;
            }
            if (obj is Storyboard sb) sb.scope = ctx.ScopeRoot;

            string name = (string)el.Attribute(XName.Get("Name", XamlNs)) ?? (string)el.Attribute("Name");
            if (name != null) RegisterName(name, obj, ctx);

            ctx.Stack.Add(obj);
            try
            {
                foreach (var a in el.Attributes()) ApplyAttribute(obj, a, el, ctx);
                var contentItems = new List<XElement>();
                var text = new StringBuilder();
                foreach (var node in el.Nodes())
                {
                    if (node is XText t) { text.Append(t.Value); continue; }
                    if (!(node is XElement child)) continue;
                    if (IsIgnorableNs(child.Name.NamespaceName)) continue;
                    if (child.Name.LocalName.Contains('.')) ApplyPropertyElement(obj, child, ctx);
                    else contentItems.Add(child);
                }
                string str = text.ToString().Trim();
                if (contentItems.Count > 0 || str.Length > 0) ApplyContent(obj, contentItems, str, el, ctx);
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
            return obj;
        }

        static string Line(XElement el) => ((System.Xml.IXmlLineInfo)el).HasLineInfo() ? ((System.Xml.IXmlLineInfo)el).LineNumber.ToString() : "?";

        static void RegisterName(string name, object obj, Ctx ctx)
        {
            if (obj is FrameworkElement fe && fe.ReadLocalValue(FrameworkElement.NameProperty) == DependencyProperty.UnsetValue) fe.Name = name;
            if (obj is Documents.TextElement te) te.Name = name;
            if (obj is VisualStateGroup g && g.Name == null) g.Name = name;
            if (obj is VisualState vs && vs.Name == null) vs.Name = name;
            (ctx.ScopeRoot ?? obj as FrameworkElement)?.RegisterNameInScope(name, obj);
        }

        static object BuildTemplate(XElement el, Type type, Ctx ctx)
        {
            var tmpl = (FrameworkTemplate)Activator.CreateInstance(type);
            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration || a.Name.Namespace == XamlNs) continue;
                if (a.Name.LocalName == "TargetType" && tmpl is ControlTemplate ct) ct.TargetType = ResolveTypeName(a.Value, el, ctx);
            }
            var root = el.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.') && !IsIgnorableNs(e.Name.NamespaceName));
            if (root != null)
            {
                var def = new Ctx { Component = ctx.Component, Assembly = ctx.Assembly, OuterResources = ctx.ResourceChain() };
                tmpl.Content = new DeferredXaml { Element = root, Definition = def };
            }
            return tmpl;
        }

        static void ApplyAttribute(object obj, XAttribute a, XElement el, Ctx ctx)
        {
            if (a.IsNamespaceDeclaration) return;
            string ns = a.Name.NamespaceName;
            if (ns == XamlNs || IsIgnorableNs(ns)) return;
            string local = a.Name.LocalName;
            if (local == "Name" && ns == "") return;   // registered already
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var owner = ResolveType((ns == "" ? el.GetDefaultNamespace() : a.Name.Namespace) + local.Substring(0, dot), ctx);
                if (owner == null) { Warn("Unknown type in attribute " + a.Name + " (line " + Line(el) + ")"); return; }
                SetMember(obj, owner, local.Substring(dot + 1), a.Value, el, ctx, isText: true);
            }
            else SetMember(obj, null, local, a.Value, el, ctx, isText: true);
        }

        static void ApplyPropertyElement(object obj, XElement child, Ctx ctx)
        {
            string local = child.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = ResolveType(child.Name.Namespace + local.Substring(0, dot), ctx);
            string prop = local.Substring(dot + 1);
            if (owner == null) { Warn("Unknown type in property element " + child.Name); return; }
            if (owner.IsInstanceOfType(obj) && !(obj is DependencyObject && HasAttachedSetter(owner, prop) && owner.GetProperty(prop) == null)) owner = null;

            var items = child.Elements().Where(e => !IsIgnorableNs(e.Name.NamespaceName)).ToList();
            if (items.Count == 0)
            {
                string txt = child.Value.Trim();
                if (txt.Length > 0) SetMember(obj, owner, prop, txt, child, ctx, isText: true);
                return;
            }

            // a collection the property already holds gets the items added
            object current = GetMember(obj, owner, prop);
            Type ptype = MemberType(obj, owner, prop);
            bool single = items.Count == 1;
            if (current != null && IsCollection(current) && !(single && ptype != null && IsAssignableFromElement(ptype, items[0], ctx) && !(current is ResourceDictionary) && !IsCollectionType(ElementTypeOf(items[0], ctx))))
            {
                AddItems(current, items, ctx);
                return;
            }
            if (single)
            {
                var value = Build(items[0], ctx, null);
                if (current is ResourceDictionary rd && value is ResourceDictionary newRd)
                {
                    // <X.Resources><ResourceDictionary>...</ResourceDictionary></X.Resources>
                    foreach (var kv in newRd) rd[kv.Key] = kv.Value;
                    foreach (var m in newRd.MergedDictionaries) rd.MergedDictionaries.Add(m);
                    return;
                }
                SetMember(obj, owner, prop, value, child, ctx, isText: false);
                return;
            }
            if (current != null) { AddItems(current, items, ctx); return; }
            Warn("Property element " + child.Name + " holds several items but is no collection");
        }

        static Type ElementTypeOf(XElement e, Ctx ctx) => ResolveType(e.Name, ctx) ?? typeof(object);
        static bool IsCollectionType(Type t) => typeof(IList).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t);
        static bool IsAssignableFromElement(Type ptype, XElement e, Ctx ctx) => ptype.IsAssignableFrom(ElementTypeOf(e, ctx)) || typeof(FrameworkTemplate).IsAssignableFrom(ptype);

        static bool IsCollection(object o) => o is IList || o is IDictionary || HasAdd(o);
        static bool HasAdd(object o) => o.GetType().GetMethods().Any(m => m.Name == "Add" && m.GetParameters().Length == 1) && o is IEnumerable && !(o is string);

        static void AddItems(object collection, List<XElement> items, Ctx ctx)
        {
            ctx.Stack.Add(collection);
            try
            {
                foreach (var it in items)
                {
                    var value = Build(it, ctx, null);
                    AddItem(collection, value, it, ctx);
                }
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
        }

        static void AddItem(object collection, object value, XElement el, Ctx ctx)
        {
            if (collection is IDictionary dict)
            {
                object key = (string)el.Attribute(XName.Get("Key", XamlNs)) ?? (string)el.Attribute(XName.Get("Name", XamlNs));
                if (key == null && value is Style st && st.TargetType != null) key = st.TargetType;
                if (key == null && value is ResourceDictionary md && collection is ResourceDictionary owner) { owner.MergedDictionaries.Add(md); return; }
                if (key == null) { Warn("Resource without x:Key: " + el.Name); return; }
                dict[key] = value;
                return;
            }
            if (collection is IList list) { list.Add(value); return; }
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add != null) add.Invoke(collection, new[] { value });
            else Warn("Cannot add " + value?.GetType().Name + " to " + collection.GetType().Name);
        }

        static void ApplyContent(object obj, List<XElement> items, string text, XElement el, Ctx ctx)
        {
            if (obj is IDictionary || (obj is IList && ContentPropertyOf(obj.GetType()) == null))
            {
                AddItems(obj, items, ctx);
                return;
            }
            string cp = ContentPropertyOf(obj.GetType());
            if (cp == null)
            {
                if (items.Count > 0) Warn(obj.GetType().Name + " takes no content (line " + Line(el) + ")");
                return;
            }
            if (items.Count == 0)
            {
                var currentText = GetMember(obj, null, cp);
                if (currentText is Documents.InlineCollection ic) { ic.Add(text); return; }
                SetMember(obj, null, cp, text, el, ctx, isText: true);
                return;
            }
            object current = GetMember(obj, null, cp);
            Type ptype = MemberType(obj, null, cp);
            if (current != null && IsCollection(current) && !(items.Count == 1 && ptype == typeof(object)))
            {
                AddItems(current, items, ctx);
                return;
            }
            if (items.Count > 1) { Warn(obj.GetType().Name + "." + cp + " takes one item (line " + Line(el) + ")"); }
            var value = Build(items[0], ctx, null);
            SetMember(obj, null, cp, value, el, ctx, isText: false);
        }

        static readonly Dictionary<Type, string> contentProps = new Dictionary<Type, string>();

        static string ContentPropertyOf(Type t)
        {
            lock (contentProps) if (contentProps.TryGetValue(t, out var c)) return c;
            string name = null;
            for (var x = t; x != null && name == null; x = x.BaseType)
                name = x.GetCustomAttributes(typeof(ContentPropertyAttribute), false).OfType<ContentPropertyAttribute>().FirstOrDefault()?.Name;
            lock (contentProps) contentProps[t] = name;
            return name;
        }

        // ------------------------------------------------------------ members

        static bool HasAttachedSetter(Type owner, string prop) => owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static) != null;

        static PropertyInfo ClrProperty(Type t, string prop)
        {
            PropertyInfo best = null;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.Name == prop && p.GetIndexParameters().Length == 0 && (best == null || best.DeclaringType.IsAssignableFrom(p.DeclaringType))) best = p;
            return best;
        }

        static object GetMember(object obj, Type owner, string prop)
        {
            if (owner != null)
            {
                var getter = owner.GetMethod("Get" + prop, BindingFlags.Public | BindingFlags.Static);
                if (getter != null && getter.GetParameters().Length == 1 && getter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                {
                    // attached collections (VisualStateManager.VisualStateGroups) are created by their getter
                    if (typeof(IList).IsAssignableFrom(getter.ReturnType)) return getter.Invoke(null, new[] { obj });
                }
                return null;
            }
            var pi = ClrProperty(obj.GetType(), prop);
            if (pi != null && pi.CanRead)
            {
                if (obj is FrameworkElement fe && prop == "Resources") return fe.Resources;
                return pi.GetValue(obj);
            }
            return null;
        }

        static Type MemberType(object obj, Type owner, string prop)
        {
            if (owner != null)
            {
                var dp = DependencyProperty.Lookup(owner, prop);
                if (dp != null) return dp.PropertyType;
                var setter = owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static);
                return setter?.GetParameters()[1].ParameterType;
            }
            var dp2 = obj is DependencyObject ? DependencyProperty.Lookup(obj.GetType(), prop) : null;
            if (dp2 != null) return dp2.PropertyType;
            return ClrProperty(obj.GetType(), prop)?.PropertyType;
        }

        /// <summary>Sets a property, an attached property (owner given) or hooks an event. Text values are converted
        /// (markup extensions included) to the member's type.</summary>
        static void SetMember(object obj, Type owner, string prop, object value, XElement el, Ctx ctx, bool isText)
        {
            if (owner != null && owner.IsInstanceOfType(obj) && ClrProperty(obj.GetType(), prop) != null) owner = null;

            if (owner == null)
            {
                // events
                var ev = obj.GetType().GetEvent(prop, BindingFlags.Public | BindingFlags.Instance);
                if (ev != null && isText) { HookEvent(obj, ev, (string)value, ctx); return; }
                if (prop == "Name" && obj is FrameworkElement) { RegisterName((string)value, obj, ctx); return; }
            }

            DependencyProperty dp = owner != null ? DependencyProperty.Lookup(owner, prop) : obj is DependencyObject ? DependencyProperty.Lookup(obj.GetType(), prop) : null;
            PropertyInfo pi = owner == null ? ClrProperty(obj.GetType(), prop) : null;
            MethodInfo attachedSetter = owner != null ? owner.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static) : null;
            Type ptype = dp?.PropertyType ?? pi?.PropertyType ?? attachedSetter?.GetParameters()[1].ParameterType;
            if (ptype == null) { Warn("Unknown member " + (owner ?? obj.GetType()).Name + "." + prop + " (line " + Line(el) + ")"); return; }

            if (isText)
            {
                string s = (string)value;
                if (s.StartsWith("{", StringComparison.Ordinal) && !s.StartsWith("{}", StringComparison.Ordinal))
                    value = MarkupExtension(s, el, ctx, ptype);
                else
                {
                    if (s.StartsWith("{}", StringComparison.Ordinal)) s = s.Substring(2);
                    if (obj is Setter setter && prop == "Property") { setter.PropertyName = s; ResolveSetter(setter, el, ctx); return; }
                    if (obj is Setter setter2 && prop == "Value") { value = SetterValue(setter2, s, el, ctx); }
                    else if (ptype == typeof(Type)) value = ResolveTypeName(s, el, ctx);
                    else if (ptype == typeof(PropertyPath)) value = new PropertyPath(s);
                    else
                    {
                        try { value = XamlValues.ConvertString(s, ptype); }
                        catch (Exception ex) { Warn("Cannot convert \"" + s + "\" to " + ptype.Name + " for " + prop + " (line " + Line(el) + "): " + ex.Message); return; }
                    }
                }
            }

            if (value is Binding b)
            {
                if (dp != null && obj is FrameworkElement) BindingExpression.Attach((DependencyObject)obj, dp, b);
                else if (pi != null) BindingExpression.AttachClr(obj, pi, ctx.Anchor(), b);
                else if (dp != null && obj is DependencyObject d) BindingExpression.AttachAnchored(d, dp, ctx.Anchor(), b);
                return;
            }

            if (dp != null && obj is DependencyObject dobj && (owner != null || attachedSetter == null))
            {
                if (attachedSetter != null && attachedSetter.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                    attachedSetter.Invoke(null, new[] { obj, XamlValues.Coerce(value, ptype) });
                else dobj.SetValue(dp, value);
                return;
            }
            if (attachedSetter != null) { attachedSetter.Invoke(null, new[] { obj, XamlValues.Coerce(value, ptype) }); return; }
            if (pi != null && pi.CanWrite) { pi.SetValue(obj, XamlValues.Coerce(value, ptype)); return; }
            if (pi != null && value != null)
            {
                // read-only collection property given one item
                var cur = pi.GetValue(obj);
                if (cur != null && IsCollection(cur)) { AddItem(cur, value, el, ctx); return; }
            }
            Warn("Cannot set " + obj.GetType().Name + "." + prop + " (line " + Line(el) + ")");
        }

        static void ResolveSetter(Setter setter, XElement el, Ctx ctx)
        {
            Type target = null;
            string pname = setter.PropertyName;
            int dot = pname.IndexOf('.');
            if (dot > 0)
            {
                target = ResolveTypeName(pname.Substring(0, dot), el, ctx);
                pname = pname.Substring(dot + 1);
            }
            if (target == null)
                for (int i = ctx.Stack.Count - 1; i >= 0 && target == null; i--) if (ctx.Stack[i] is Style st) target = st.TargetType;
            if (target != null) setter.Property = DependencyProperty.Lookup(target, pname);
            setter.PropertyName = pname;
        }

        static object SetterValue(Setter setter, string s, XElement el, Ctx ctx)
        {
            var t = setter.Property?.PropertyType;
            if (t == null) return s;
            // A value that does not convert stays a plain string here instead of raising a parse
            // error.
            try { return XamlValues.ConvertString(s, t); } catch { return s; }
        }

        static void HookEvent(object obj, EventInfo ev, string handler, Ctx ctx)
        {
            var target = ctx.Component;
            // When there is no component, as under XamlReader.Load, an event attribute only prints
            // a warning and is skipped. The runtime's XamlReader.Load refuses event attributes
            // with an exception.
            if (target == null) { Warn("Event " + ev.Name + "=\"" + handler + "\" has no component to hook to"); return; }
            MethodInfo m = null;
            for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == handler && x.GetParameters().Length == 2);
            if (m == null) throw new XamlParseException("No handler " + target.GetType().Name + "." + handler + " for event " + ev.Name);
            ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, target, m));
        }

        // ------------------------------------------------------------ markup extensions

        static object MarkupExtension(string s, XElement el, Ctx ctx, Type targetType)
        {
            var (name, positional, named) = ParseExtension(s);
            switch (StripPrefix(name))
            {
                case "StaticResource":
                    return FindResource(positional.FirstOrDefault() ?? "", ctx, el);
                case "Binding":
                {
                    var b = new Binding();
                    if (positional.Count > 0) b.Path = new PropertyPath(positional[0]);
                    foreach (var kv in named) ApplyBindingArg(b, kv.Key, kv.Value, el, ctx);
                    return b;
                }
                case "TemplateBinding":
                    return new Binding(positional.FirstOrDefault() ?? "") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };
                case "RelativeSource":
                    // Any mode text other than Self is read as TemplatedParent here, instead of
                    // being rejected.
                    return new RelativeSource(positional.FirstOrDefault() == "Self" ? RelativeSourceMode.Self : RelativeSourceMode.TemplatedParent);
                case "Null":
                    return null;
                case "Type":
                    return ResolveTypeName(positional.FirstOrDefault() ?? "", el, ctx);
                // x:Static is resolved here by reading a public static property or field, although
                // Silverlight's XAML has no x:Static extension.
                case "Static":
                {
                    string p = positional.FirstOrDefault() ?? "";
                    int dot = p.LastIndexOf('.');
                    var t = ResolveTypeName(p.Substring(0, dot), el, ctx);
                    var member = p.Substring(dot + 1);
                    return (object)t?.GetProperty(member, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? t?.GetField(member, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                }
                default:
                    Warn("Unknown markup extension " + s);
                    return null;
            }
        }

        static string StripPrefix(string n) { int c = n.IndexOf(':'); return c < 0 ? n : n.Substring(c + 1); }

        static void ApplyBindingArg(Binding b, string key, string value, XElement el, Ctx ctx)
        {
            object Ext(string v) => v.StartsWith("{", StringComparison.Ordinal) ? MarkupExtension(v, el, ctx, typeof(object)) : v;
            switch (key)
            {
                case "Path": b.Path = new PropertyPath(value); break;
                case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), value, true); break;
                case "Converter": b.Converter = Ext(value) as IValueConverter; break;
                case "ConverterParameter": b.ConverterParameter = Ext(value); break;
                case "ConverterCulture": b.ConverterCulture = new CultureInfo(value); break;
                case "ElementName": b.ElementName = value; break;
                case "Source": b.Source = Ext(value); break;
                case "RelativeSource": b.RelativeSource = Ext(value) as RelativeSource; break;
                case "StringFormat": b.StringFormat = value; break;
                case "FallbackValue": b.FallbackValue = Ext(value); break;
                case "TargetNullValue": b.TargetNullValue = Ext(value); break;
                case "UpdateSourceTrigger": b.UpdateSourceTrigger = (UpdateSourceTrigger)Enum.Parse(typeof(UpdateSourceTrigger), value, true); break;
                // Other keys, such as ValidatesOnExceptions or NotifyOnValidationError, are
                // dropped silently here, while the runtime's Binding sets them.
                default: break;
            }
        }

        /// <summary>"{Name a, K=v, K2={Nested x}}" → name, positional args, named args (quotes '...' removed).</summary>
        internal static (string, List<string>, List<KeyValuePair<string, string>>) ParseExtension(string s)
        {
            s = s.Trim();
            s = s.Substring(1, s.Length - 2).Trim();
            int sp = 0;
            while (sp < s.Length && !char.IsWhiteSpace(s[sp])) sp++;
            string name = s.Substring(0, sp);
            string rest = s.Substring(sp);
            var parts = new List<string>();
            int depth = 0; bool quote = false; var cur = new StringBuilder();
            foreach (char ch in rest)
            {
                if (ch == '\'' && depth == 0) { quote = !quote; continue; }
                if (!quote)
                {
                    if (ch == '{') depth++;
                    if (ch == '}') depth--;
                    if (ch == ',' && depth == 0) { parts.Add(cur.ToString()); cur.Clear(); continue; }
                }
                cur.Append(ch);
            }
            if (cur.ToString().Trim().Length > 0) parts.Add(cur.ToString());
            var positional = new List<string>();
            var named = new List<KeyValuePair<string, string>>();
            foreach (var p in parts)
            {
                string part = p.Trim();
                int eq = -1, d = 0;
                for (int i = 0; i < part.Length; i++) { if (part[i] == '{') d++; else if (part[i] == '}') d--; else if (part[i] == '=' && d == 0) { eq = i; break; } }
                if (eq < 0) positional.Add(part);
                else named.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), part.Substring(eq + 1).Trim()));
            }
            return (name, positional, named);
        }

        static object FindResource(string key, Ctx ctx, XElement el)
        {
            foreach (var owner in ctx.ResourceChain())
            {
                ResourceDictionary rd = owner switch
                {
                    ResourceDictionary r => r,
                    FrameworkElement fe => fe.resourcesOrNull,
                    Application app => app.Resources,
                    _ => null,
                };
                if (rd != null && rd.TryGet(key, out var v)) return v;
            }
            var found = Application.FindAppResource(key);
            if (found == null) Warn("StaticResource " + key + " not found (line " + Line(el) + ")");
            return found;
        }

        /// <summary>
        /// Unknown members, values that fail to convert, unknown markup extensions, missing
        /// StaticResource keys and resources without a key only print a line to standard error, and
        /// building goes on. The runtime's parser stops with a XamlParseException in these cases.
        /// </summary>
        internal static void Warn(string message) => Console.Error.WriteLine("[xaml] " + message);
    }

    /// <summary>Text → property type conversions, and coercion of values set from code or bindings.</summary>
    internal static class XamlValues
    {
        static readonly char[] sep = { ',', ' ' };

        static double[] Numbers(string s) => s.Split(sep, StringSplitOptions.RemoveEmptyEntries).Select(x => Double(x)).ToArray();

        static double Double(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase) || s.Equals("NaN", StringComparison.OrdinalIgnoreCase)) return double.NaN;
            if (s.Equals("Infinity", StringComparison.OrdinalIgnoreCase)) return double.PositiveInfinity;
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static object ConvertString(string s, Type t)
        {
            var under = Nullable.GetUnderlyingType(t);
            if (under != null) { if (s == null || s.Trim() == "" || s == "{x:Null}") return null; t = under; }
            if (t == typeof(string) || t == typeof(object)) return s;
            if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ','), true);
            if (t == typeof(bool)) return bool.Parse(s.Trim());
            if (t == typeof(double)) return Double(s);
            if (t == typeof(float)) return (float)Double(s);
            if (t == typeof(int)) return int.Parse(s.Trim(), CultureInfo.InvariantCulture);
            if (t == typeof(long)) return long.Parse(s.Trim(), CultureInfo.InvariantCulture);
            if (t == typeof(byte)) return byte.Parse(s.Trim(), CultureInfo.InvariantCulture);
            if (t == typeof(char)) return s.Length > 0 ? s[0] : '\0';
            if (t == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1], n[0], n[1]), 4 => new Thickness(n[0], n[1], n[2], n[3]), _ => throw new FormatException("Thickness " + s) };
            }
            if (t == typeof(CornerRadius))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (t == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (t == typeof(Rect)) { var n = Numbers(s); return new Rect(n[0], n[1], n[2], n[3]); }
            if (t == typeof(GridLength))
            {
                s = s.Trim();
                if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
                if (s.EndsWith("*", StringComparison.Ordinal)) return new GridLength(s.Length == 1 ? 1 : Double(s.TrimEnd('*')), GridUnitType.Star);
                return new GridLength(Double(s));
            }
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s.Trim(), CultureInfo.InvariantCulture);
            if (t == typeof(Duration))
            {
                s = s.Trim();
                // Forever maps to Duration.Automatic here, unlike the runtime, which gives
                // Duration.Forever.
                if (s == "Automatic" || s == "Forever") return Duration.Automatic;
                return new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
            }
            if (t == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(s.Trim(), CultureInfo.InvariantCulture));
            // Only "Forever" is understood here. Counts such as "3x" and time spans give the
            // default value, while the runtime parses both.
            if (t == typeof(RepeatBehavior)) return s.Trim() == "Forever" ? RepeatBehavior.Forever : default;
            if (t == typeof(Color)) return ParseColor(s);
            if (t == typeof(Brush) || t == typeof(SolidColorBrush)) return new SolidColorBrush(ParseColor(s));
            if (t == typeof(Uri)) return new Uri(s.Trim(), UriKind.RelativeOrAbsolute);
            if (t == typeof(ImageSource) || t == typeof(BitmapSource) || t == typeof(BitmapImage))
                return s.Trim().Length == 0 ? null : new BitmapImage(new Uri(s.Trim(), UriKind.RelativeOrAbsolute));
            if (t == typeof(FontFamily)) return new FontFamily(s);
            if (t == typeof(FontWeight))
            {
                var p = typeof(FontWeights).GetProperty(s.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                // An unknown weight name falls back to Normal here instead of failing as it does
                // in the runtime.
                return p != null ? p.GetValue(null) : FontWeights.Normal;
            }
            // The text is ignored and the default FontStretch is always returned, whereas the
            // runtime parses names such as Condensed.
            if (t == typeof(FontStretch)) return default(FontStretch);
            if (t == typeof(PropertyPath)) return new PropertyPath(s);
            if (t == typeof(InputScope))
                return new InputScope { Names = { new InputScopeName((InputScopeNameValue)Enum.Parse(typeof(InputScopeNameValue), s.Trim(), true)) } };
            // The cursor name is ignored, so every text gives a new, featureless Cursor. The
            // runtime maps names such as Hand to the matching Cursors value.
            if (t == typeof(Cursor)) return new Cursor();
            // Path markup and other text for geometries, transforms and projections is not parsed
            // here, and all of it gives null. The runtime builds a geometry from path data.
            if (t == typeof(Geometry) || t == typeof(Transform) || t == typeof(Projection)) return null;
            if (t == typeof(Documents.TextDecorationCollection)) return s.Trim() == "Underline" ? Documents.TextDecorations.Underline : null;
            var parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
            if (parse != null) return parse.Invoke(null, new object[] { s });
            if (typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            throw new FormatException("No conversion from text to " + t.Name);
        }

        internal static Color ParseColor(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#", StringComparison.Ordinal))
            {
                string h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
                uint v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                if (h.Length == 6) v |= 0xFF000000;
                return Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p != null) return (Color)p.GetValue(null);
            var sys = System.Drawing.Color.FromName(s);
            if (sys.IsKnownColor) return Color.FromArgb(sys.A, sys.R, sys.G, sys.B);
            throw new FormatException("Unknown colour " + s);
        }

        /// <summary>True when a property of type <paramref name="t"/> can hold <paramref name="value"/>.</summary>
        internal static bool Fits(object value, Type t)
        {
            if (value == null) return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
            return t.IsInstanceOfType(value) || (Nullable.GetUnderlyingType(t)?.IsInstanceOfType(value) ?? false);
        }

        /// <summary>Makes a value fit a property type: text is converted, numbers changed, Color → brush, Uri → image.</summary>
        internal static object Coerce(object value, Type t)
        {
            if (t == null) return value;
            if (value == null) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(t) ?? t;
            if (under.IsInstanceOfType(value)) return value;
            try
            {
                if (value is string s) return ConvertString(s, t);
                if (t == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
                if (under.IsEnum && value is IConvertible) return Enum.ToObject(under, value);
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(under)) return Convert.ChangeType(value, under, CultureInfo.InvariantCulture);
                if (value is Color c && typeof(Brush).IsAssignableFrom(t)) return new SolidColorBrush(c);
                if (value is Uri u && typeof(ImageSource).IsAssignableFrom(t)) return new BitmapImage(u);
            }
            catch (Exception) { }
            return value;
        }
    }

    /// <summary>The phone's built-in theme resources (dark theme) and the libraries' Themes/generic.xaml default styles.</summary>
    internal static class ThemeResources
    {
        static ResourceDictionary builtin;
        static readonly Dictionary<Assembly, ResourceDictionary> generic = new Dictionary<Assembly, ResourceDictionary>();

        internal static object Find(object key)
        {
            builtin ??= Build();
            return builtin.TryGet(key, out var v) ? v : null;
        }

        internal static Style FindDefaultStyle(Type key)
        {
            if (key == null) return null;
            var asm = key.Assembly;
            ResourceDictionary rd;
            lock (generic)
            {
                if (!generic.TryGetValue(asm, out rd))
                {
                    rd = null;
                    using var s = asm.GetManifestResourceStream("Themes/generic.xaml") ?? asm.GetManifestResourceNames()
                        .Where(n => n.EndsWith("generic.xaml", StringComparison.OrdinalIgnoreCase)).Select(n => asm.GetManifestResourceStream(n)).FirstOrDefault();
                    generic[asm] = null;
                    if (s != null)
                    {
                        rd = new ResourceDictionary();
                        var doc = XDocument.Load(s, LoadOptions.SetLineInfo);
                        XamlReaderCore.Build(doc.Root, new XamlReaderCore.Ctx { Assembly = asm }, rd);
                    }
                    generic[asm] = rd;
                }
            }
            return rd != null && rd.TryGet(key, out var v) ? v as Style : null;
        }

        /// <summary>
        /// Only the dark theme with a fixed accent colour is built here, whereas the phone runtime
        /// takes its theme and accent colours from the user's settings.
        /// </summary>
        static ResourceDictionary Build()
        {
            var rd = new ResourceDictionary();
            Color C(uint v) => Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            void Brush(string name, uint argb) { rd[name + "Color"] = C(argb); rd[name + "Brush"] = new SolidColorBrush(C(argb)); }
            Brush("PhoneForeground", 0xFFFFFFFF); Brush("PhoneBackground", 0xFF000000); Brush("PhoneAccent", 0xFF1BA1E2);
            Brush("PhoneContrastForeground", 0xFF000000); Brush("PhoneContrastBackground", 0xFFFFFFFF); Brush("PhoneDisabled", 0x66FFFFFF);
            Brush("PhoneSubtle", 0x99FFFFFF); Brush("PhoneChrome", 0xFF1F1F1F); Brush("PhoneBorder", 0xBFFFFFFF);
            Brush("PhoneTextBox", 0xBFFFFFFF); Brush("PhoneTextBoxForeground", 0xFF000000); Brush("PhoneTextBoxEditBackground", 0xFFFFFFFF);
            Brush("PhoneTextBoxEditBorder", 0xFFFFFFFF); Brush("PhoneTextBoxSelectionForeground", 0xFFFFFFFF); Brush("PhoneTextBoxReadOnly", 0x77000000);
            Brush("PhoneSemitransparent", 0xAA000000); Brush("PhoneInactive", 0x33FFFFFF); Brush("PhoneRadioCheckBox", 0xBFFFFFFF);
            rd["PhoneTransparentBrush"] = new SolidColorBrush(Colors.Transparent);
            rd["TransparentBrush"] = new SolidColorBrush(Colors.Transparent);
            foreach (var f in new[] { "Normal", "Light", "SemiLight", "SemiBold" }) rd["PhoneFontFamily" + f] = new FontFamily("Segoe WP " + f);
            var sizes = new Dictionary<string, double> { ["Small"] = 18.667, ["Normal"] = 20, ["Medium"] = 22.667, ["MediumLarge"] = 25.333, ["Large"] = 32, ["ExtraLarge"] = 42.667, ["ExtraExtraLarge"] = 72, ["Huge"] = 186.667 };
            foreach (var kv in sizes) rd["PhoneFontSize" + kv.Key] = kv.Value;
            rd["PhoneHorizontalMargin"] = new Thickness(12, 0, 12, 0);
            rd["PhoneVerticalMargin"] = new Thickness(0, 12, 0, 12);
            rd["PhoneMargin"] = new Thickness(12);
            rd["PhoneTouchTargetOverhang"] = new Thickness(12);
            rd["PhoneTouchTargetLargeOverhang"] = new Thickness(12, 20, 12, 20);
            rd["PhoneBorderThickness"] = new Thickness(3);
            rd["PhoneStrokeThickness"] = 3.0;
            Style TextStyle(double size, string family, Brush fg)
            {
                var st = new Style(typeof(TextBlock));
                st.Setters.Add(new Setter(TextBlock.FontSizeProperty, size));
                st.Setters.Add(new Setter(TextBlock.FontFamilyProperty, new FontFamily("Segoe WP " + family)));
                if (fg != null) st.Setters.Add(new Setter(TextBlock.ForegroundProperty, fg));
                st.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(12, 0, 12, 0)));
                return st;
            }
            var fgb = (Brush)rd["PhoneForegroundBrush"];
            rd["PhoneTextNormalStyle"] = TextStyle(20, "Normal", fgb);
            rd["PhoneTextTitle1Style"] = TextStyle(72, "SemiLight", fgb);
            rd["PhoneTextTitle2Style"] = TextStyle(32, "SemiLight", fgb);
            rd["PhoneTextTitle3Style"] = TextStyle(22.667, "Normal", fgb);
            rd["PhoneTextLargeStyle"] = TextStyle(32, "SemiLight", fgb);
            rd["PhoneTextExtraLargeStyle"] = TextStyle(42.667, "SemiLight", fgb);
            rd["PhoneTextGroupHeaderStyle"] = TextStyle(32, "SemiLight", (Brush)rd["PhoneSubtleBrush"]);
            rd["PhoneTextSmallStyle"] = TextStyle(18.667, "Normal", (Brush)rd["PhoneSubtleBrush"]);
            rd["PhoneTextSubtleStyle"] = TextStyle(20, "Normal", (Brush)rd["PhoneSubtleBrush"]);
            rd["PhoneTextAccentStyle"] = TextStyle(20, "SemiBold", (Brush)rd["PhoneAccentBrush"]);
            rd["PhoneTextContrastStyle"] = TextStyle(20, "SemiBold", (Brush)rd["PhoneContrastForegroundBrush"]);
            rd["PhoneTextHugeStyle"] = TextStyle(186.667, "SemiBold", fgb);
            rd["PhoneTextBlockBase"] = TextStyle(20, "Normal", fgb);
            return rd;
        }
    }
}
