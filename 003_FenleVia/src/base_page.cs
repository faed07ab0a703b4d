/*
 * base_page keeps CSS-like classes as space-separated ".name" tokens in StyleId and finds elements
 * by type and class with a depth-first walk of the logical tree. copy clones template views by
 * copying each bindable property that is set, using per-type property lists that are cached in a
 * static table. element_data attaches a string dictionary to an element through a weak table, so
 * the data goes away with the element. The remaining helpers wire tap and secondary-click gestures
 * and move views while keeping their AbsoluteLayout bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenleVia
{
    /// <summary>
    /// Page helpers: classes kept as ".name" words in StyleId, selector lookups, template copies,
    /// element data, gestures and easings.
    /// </summary>
    public class base_page : ContentPage
    {
        /// <summary>
        /// One shared easings object builds the curves, and each page gets its own Easing
        /// instances. The points match the CSS ones: teal is CSS ease, and ease_out and ease_in_out
        /// are CSS ease-out and ease-in-out.
        /// </summary>
        static CubicBezierEasings.easings easings = new CubicBezierEasings.easings();
        public Easing teal = easings.bezier(.25, .1, .25, 1);
        public Easing ease_out = easings.bezier(0, 0, .58, 1);
        public Easing ease_in_out = easings.bezier(.42, 0, .58, 1);
        public Easing ease_out_x = easings.bezier(.19, 1, .22, 1);
        public Easing ease_out_x_2 = easings.bezier(.23, 1, .32, 1);
        public Easing ease_out_x_4 = easings.bezier(.16, 1, .3, 1);
        public Easing ease_in_2 = easings.bezier(.55, .085, .68, .53);
        public Easing ease_in_3 = easings.bezier(.55, .055, .675, .19);
        public Easing ease_out_3 = easings.bezier(.215, .61, .355, 1);
        public Easing ease_out_4 = easings.bezier(.165, .84, .44, 1);

        /// <summary>
        /// The weak table does not keep elements alive, and an entry goes away with its element.
        /// </summary>
        ConditionalWeakTable<Element, Dictionary<string, string>> element_data_table = new ConditionalWeakTable<Element, Dictionary<string, string>>();

        static List<string> classes(Element element)
        {
            // A null StyleId gives an empty list, and runs of spaces are dropped, so "  .a   .b"
            // gives [".a", ".b"]. Words without a dot are kept by add_class and remove_class.
            return (element.StyleId ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public bool has_class(Element element, string name)
        {
            // name is passed without its dot, so has_class(e, "title") looks for ".title".
            return classes(element).Contains("." + name);
        }

        public void add_class(Element element, string name)
        {
            if (!has_class(element, name))
            {
                // A new class is appended at the end. The has_class check keeps duplicates out.
                element.StyleId = string.Join(" ", classes(element).Concat(new string[] { "." + name }));
            }
        }

        public void remove_class(Element element, string name)
        {
            // Every occurrence is removed and spacing is normalised. When the last class goes,
            // StyleId becomes "".
            element.StyleId = string.Join(" ", classes(element).Where(c => c != "." + name));
        }

        public List<Element> children(Element root)
        {
            // Only logical children are returned, so the walk in find follows the Forms element
            // tree.
            return ((IElementController)root).LogicalChildren.ToList();
        }

        /// <summary>
        /// The descendants of root, in document order, that match "Type.class", "Type" or ".class";
        /// first_only stops at the first match.
        /// </summary>
        public List<Element> find(Element root, string selector, bool first_only = false)
        {
            // "Label.title" splits into type "Label" and name "title". ".title" gives an empty
            // type, which matches any type, and "Label" gives a null name, which matches any
            // class. "Label.a.b" looks for the single token ".a.b".
            int dot = selector.IndexOf('.');
            string type = dot == -1 ? selector : selector.Substring(0, dot);
            string name = dot == -1 ? null : selector.Substring(dot + 1);
            List<Element> found = new List<Element>();
            // Children are pushed in reverse, so they pop in their own order, which makes the walk
            // pre-order document order. root itself is never tested.
            Stack<Element> pending = new Stack<Element>(children(root).AsEnumerable().Reverse());
            // first_only is checked at the loop head, so the walk stops right after the first
            // match is added.
            while (pending.Count > 0 && !(first_only && found.Count > 0))
            {
                Element element = pending.Pop();
                // The runtime type's simple name must equal the type exactly, so a subclass of
                // Label does not match "Label".
                if ((type == "" || element.GetType().Name == type) && (name == null || has_class(element, name)))
                {
                    found.Add(element);
                }
                foreach (Element child in children(element).AsEnumerable().Reverse())
                {
                    pending.Push(child);
                }
            }
            return found;
        }

        /// <summary>
        /// Shorthand for find over the whole page, returning every match.
        /// </summary>
        public List<Element> _(string selector)
        {
            return find(this, selector);
        }

        /// <summary>
        /// The cache is static, so it is shared by every page and filled on first use for each
        /// type.
        /// </summary>
        static Dictionary<Type, BindableProperty[]> copied_properties_by_type = new Dictionary<Type, BindableProperty[]>();

        /// <summary>
        /// The settable bindable properties of a type and the layouts' attached ones, found once a
        /// type.
        /// </summary>
        static BindableProperty[] copied_properties(Type type)
        {
            if (!copied_properties_by_type.TryGetValue(type, out BindableProperty[] properties))
            {
                properties = copied_properties_by_type[type] = find_copied_properties(type);
            }
            return properties;
        }

        /// <summary>
        /// Public static BindableProperty fields of the type and its bases are gathered, plus
        /// AbsoluteLayout's and FlexLayout's own attached ones so a template's layout placement is
        /// copied. Read-only properties are dropped, and so are properties whose values are
        /// elements, since those children are copied recursively in copy instead. Distinct removes
        /// repeats.
        /// </summary>
        static BindableProperty[] find_copied_properties(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Concat(typeof(AbsoluteLayout).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Concat(typeof(FlexLayout).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(f => f.FieldType == typeof(BindableProperty))
                .Select(f => (BindableProperty)f.GetValue(null))
                .Where(p => !p.IsReadOnly && !typeof(Element).IsAssignableFrom(p.ReturnType))
                .Distinct().ToArray();
        }

        /// <summary>
        /// A deep copy of a template view: every bindable property that is set, StyleId, and the
        /// children copied in order. Handlers are not copied.
        /// </summary>
        public Element copy(Element element)
        {
            // The element's type needs a public parameterless constructor, or Activator throws.
            Element clone = (Element)Activator.CreateInstance(element.GetType());
            foreach (BindableProperty property in copied_properties(element.GetType()))
            {
                // Only locally set values are copied, so defaults stay defaults on the clone.
                if (element.IsSet(property))
                {
                    clone.SetValue(property, element.GetValue(property));
                }
            }
            // StyleId is set here so the clone keeps the template's classes. Entries in
            // element_data are not carried over, so id() of a clone is "".
            clone.StyleId = element.StyleId;
            // Layout children, ContentView content and ScrollView content are each copied
            // recursively in order. Other views are copied without their children.
            if (element is Layout<View> layout)
            {
                foreach (View child in layout.Children)
                {
                    ((Layout<View>)clone).Children.Add((View)copy(child));
                }
            }
            else if (element is ContentView content_view && content_view.Content != null)
            {
                ((ContentView)clone).Content = (View)copy(content_view.Content);
            }
            else if (element is ScrollView scroll_view && scroll_view.Content != null)
            {
                ((ScrollView)clone).Content = (View)copy(scroll_view.Content);
            }
            return clone;
        }

        public Dictionary<string, string> element_data(Element element)
        {
            // The first access to an element creates its empty dictionary.
            return element_data_table.GetValue(element, e => new Dictionary<string, string>());
        }

        public void edit_element_data(Element element, string key, string value)
        {
            element_data(element)[key] = value;
        }

        /// <summary>
        /// With a value, the value is stored and returned. Without one, the stored id is returned,
        /// or "" when none was set.
        /// </summary>
        public string id(Element e, string value = null)
        {
            if (value != null)
            {
                edit_element_data(e, "id", value);
                return value;
            }
            return element_data(e).TryGetValue("id", out string stored) ? stored : "";
        }

        public void tapped(View view, EventHandler handler, int taps = 1)
        {
            // Each call adds a new recognizer, so tapping a view wired twice runs both handlers.
            TapGestureRecognizer recognizer = new TapGestureRecognizer { NumberOfTapsRequired = taps };
            recognizer.Tapped += handler;
            view.GestureRecognizers.Add(recognizer);
        }

        /// <summary>
        /// on_double runs on a double tap, on_secondary on a secondary (right) click.
        /// </summary>
        public void double_tapped(View view, Func<Task<bool>> on_double, Func<Task<bool>> on_secondary)
        {
            tapped(view, async (s, e) => await on_double(), 2);
            // Only secondary-button clicks reach on_secondary.
            ClickGestureRecognizer secondary = new ClickGestureRecognizer { Buttons = ButtonsMask.Secondary };
            secondary.Clicked += async (s, e) => await on_secondary();
            view.GestureRecognizers.Add(secondary);
        }

        /// <summary>
        /// Animates element to bounds and keeps it there as its AbsoluteLayout bounds; a length of
        /// 0 places it at once.
        /// </summary>
        public async Task<bool> layout_to(VisualElement element, double x, double y, Rectangle bounds, uint length, Easing easing)
        {
            if (length > 0)
            {
                // LayoutTo moves the element over length ms with the given easing.
                await element.LayoutTo(bounds, length, easing);
            }
            else
            {
                element.Layout(bounds);
            }
            // The layout bounds are updated after the move, so the next layout pass keeps the
            // element where it ended.
            AbsoluteLayout.SetLayoutBounds(element, bounds);
            return true;
        }
    }
}
