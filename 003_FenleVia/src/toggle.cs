/*
 * Builds a two-position switch from a copied UI template and keeps its boolean state. The
 * constructor copies the ".toggle_container" layout from the page's "templates" stack, places the
 * knob for the start state, wires a tap handler and appends the copy to the given container.
 * interlope true puts the knob at x 0 and false puts it at x 40. Taps flip the state with an
 * animation and report the new state, while set_interlope moves the knob without reporting.
 */
using System;

using Xamarin.Forms;

namespace FenleVia
{
    public class toggle
    {
        AbsoluteLayout toggle_container_template;
        AbsoluteLayout toggle_container;
        base_page page;
        StackLayout container;
        CubicBezierEasings.easings easings = new CubicBezierEasings.easings();
        Easing ease_out_4;
        bool interlope = true;
        /// <summary>
        /// Optional handler that receives the new state after each tap; its task is started and not
        /// awaited, so the tap handler does not wait for it.
        /// </summary>
        Func<string, System.Threading.Tasks.Task<string>> callback;

        public toggle(base_page page, StackLayout container, bool start_position, Func<string, System.Threading.Tasks.Task<string>> callback = null)
        {
            interlope = start_position;

            this.callback = callback;
            this.container = container;

            ease_out_4 = easings.bezier(.88,.36,.16,.59);

            this.page = page;

            toggle_container_template = (AbsoluteLayout)page.find(page.FindByName<StackLayout>("templates"), ".toggle_container", false)[0];
            toggle_container = (AbsoluteLayout)this.page.copy(toggle_container_template);

            Frame toggle = (Frame)this.page.find(toggle_container, ".toggle", false)[0];
            Frame toggle_button = (Frame)this.page.find(toggle, ".toggle_button", false)[0];

            // A duration of 0 places the knob at the off position at once instead of animating it
            // from the template's position.
            if (interlope == false)
            {
                this.page.layout_to(toggle_button, 40, 0, new Rectangle(40, 0, 40, 40), 0, ease_out_4);
            }

            this.page.tapped(toggle, (s, e) =>
            {
                if (this.interlope)
                {
                    this.page.layout_to(toggle_button, 40, 0, new Rectangle(40, 0, 40, 40), 150, ease_out_4);
                    this.interlope = false;
                }
                else
                {
                    this.page.layout_to(toggle_button, 0, 0, new Rectangle(0, 0, 40, 40), 150, ease_out_4);
                    this.interlope = true;
                }
                // bool.ToString gives "True" or "False", the string the callback receives.
                string _interlope = this.interlope.ToString();
                if (this.callback != null)
                {
                    this.callback(_interlope);
                }
            }, 1);

            container.Children.Add(toggle_container);
        }

        public void set_interlope(bool interlope)
        {
            // The knob is looked up again inside the copied container. Asking for the current
            // state returns without any animation, and no callback is called in either case.
            Frame toggle_button = (Frame)page.find(page.find(toggle_container, ".toggle", false)[0], ".toggle_button", false)[0];
            if (this.interlope == interlope)
            {
                return;
            }
            else if (interlope == false)
            {
                page.layout_to(toggle_button, 40, 0, new Rectangle(40, 0, 40, 40), 150, ease_out_4);
                this.interlope = false;
            }
            else
            {
                page.layout_to(toggle_button, 0, 0, new Rectangle(0, 0, 40, 40), 150, ease_out_4);
                this.interlope = true;
            }
        }
        public bool get_state()
        {
            return this.interlope;
        }
    }
}
