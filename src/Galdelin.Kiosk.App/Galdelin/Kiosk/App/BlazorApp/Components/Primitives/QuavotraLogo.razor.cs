/*
 * Draws the chain logo as an inline SVG with a fixed 112 by 42 viewBox, so it scales to whatever
 * size its CSS class gives it. The shapes and gradient definitions are constant markup strings
 * written straight into the svg element. This keeps the render tree to a single element holding
 * two raw markup blocks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Primitives {
    public class QuavotraLogo : ComponentBase {
        /// <summary>
        /// A caller-supplied class replaces the default one entirely, so a caller who wants the
        /// default styling plus extra classes must repeat the default name.
        /// </summary>
        [Parameter] public string CssClass { get; set; } = "quavotra-logo";

        /// <summary>
        /// Holds three shapes, each written twice: first with a solid fill, then with a gradient
        /// fill that refers to an id in Gradients. The gradient copy is painted over the solid one.
        /// If a gradient id does not resolve, SVG leaves that copy unpainted and the solid fill
        /// stays visible.
        /// </summary>
        private const string Paths =
            "<path d=\"M28.589 0.296387H38.8814V40.3674H28.589V34.9582H10.1766L20.5076 25.1557H28.589V14.5114L0 41.2964V27.1588L28.589 0.296387Z\" fill=\"#EF3E33\"></path>\n" +
            "<path d=\"M28.589 0.296387H38.8814V40.3674H28.589V34.9582H10.1766L20.5076 25.1557H28.589V14.5114L0 41.2964V27.1588L28.589 0.296387Z\" fill=\"url(#paint0_linear_829_4416)\"></path>\n" +
            "<path d=\"M50.1393 11.2504H41.691V0.75119H78.5931L67.4993 11.2504H61.2234V40.8222H50.1393V11.2504Z\" fill=\"#EF3E33\"></path>\n" +
            "<path d=\"M50.1393 11.2504H41.691V0.75119H78.5931L67.4993 11.2504H61.2234V40.8222H50.1393V11.2504Z\" fill=\"url(#paint1_linear_829_4416)\"></path>\n" +
            "<path d=\"M101.785 10.4278H81.171V31.1843H92.3324C92.8157 31.2004 93.2928 31.0724 93.7035 30.8166C94.0782 30.5824 94.3794 30.247 94.5724 29.8489C94.7831 29.3945 94.8887 28.8984 94.8814 28.3974C94.8985 27.6914 94.6582 27.0033 94.2055 26.4621C93.9683 26.2042 93.6778 26.0013 93.3543 25.8676C93.0308 25.7339 92.682 25.6726 92.3324 25.6879H83.3917V15.9822H94.3503C95.7944 15.9671 97.2244 16.2676 98.5407 16.8628C99.8495 17.438 101.021 18.2857 101.978 19.3497C102.986 20.4758 103.761 21.7915 104.257 23.2204C104.836 24.8434 105.121 26.5575 105.097 28.2813C105.092 29.8923 104.808 31.4903 104.257 33.0035C103.721 34.4582 102.941 35.8099 101.949 36.9999C101.011 38.1511 99.8519 39.102 98.5407 39.7965C97.2662 40.4692 95.8487 40.8243 94.4083 40.8319H70.9462V10.4278L81.171 0.75119H112L101.785 10.4278Z\" fill=\"#EF3E33\"></path>\n" +
            "<path d=\"M101.785 10.4278H81.171V31.1843H92.3324C92.8157 31.2004 93.2928 31.0724 93.7035 30.8166C94.0782 30.5824 94.3794 30.247 94.5724 29.8489C94.7831 29.3945 94.8887 28.8984 94.8814 28.3974C94.8985 27.6914 94.6582 27.0033 94.2055 26.4621C93.9683 26.2042 93.6778 26.0013 93.3543 25.8676C93.0308 25.7339 92.682 25.6726 92.3324 25.6879H83.3917V15.9822H94.3503C95.7944 15.9671 97.2244 16.2676 98.5407 16.8628C99.8495 17.438 101.021 18.2857 101.978 19.3497C102.986 20.4758 103.761 21.7915 104.257 23.2204C104.836 24.8434 105.121 26.5575 105.097 28.2813C105.092 29.8923 104.808 31.4903 104.257 33.0035C103.721 34.4582 102.941 35.8099 101.949 36.9999C101.011 38.1511 99.8519 39.102 98.5407 39.7965C97.2662 40.4692 95.8487 40.8243 94.4083 40.8319H70.9462V10.4278L81.171 0.75119H112L101.785 10.4278Z\" fill=\"url(#paint2_linear_829_4416)\"></path>\n";

        /// <summary>
        /// Each gradient runs vertically in user-space units over the logo's full height, so all
        /// three shapes share one continuous fade rather than each fading over its own height. The
        /// ids here must match the url references in Paths exactly.
        /// </summary>
        private const string Gradients =
            "<defs><linearGradient id=\"paint0_linear_829_4416\" x1=\"56\" y1=\"0.296387\" x2=\"56\" y2=\"41.2964\" gradientUnits=\"userSpaceOnUse\"><stop stop-color=\"#EF3E33\"></stop>\n" +
            "<stop offset=\"1\" stop-color=\"#A5251D\"></stop></linearGradient>\n" +
            "<linearGradient id=\"paint1_linear_829_4416\" x1=\"56\" y1=\"0.296387\" x2=\"56\" y2=\"41.2964\" gradientUnits=\"userSpaceOnUse\"><stop stop-color=\"#EF3E33\"></stop>\n" +
            "<stop offset=\"1\" stop-color=\"#A5251D\"></stop></linearGradient>\n" +
            "<linearGradient id=\"paint2_linear_829_4416\" x1=\"56\" y1=\"0.296387\" x2=\"56\" y2=\"41.2964\" gradientUnits=\"userSpaceOnUse\"><stop stop-color=\"#EF3E33\"></stop>\n" +
            "<stop offset=\"1\" stop-color=\"#A5251D\"></stop></linearGradient></defs>";

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "class", CssClass);
            // Matches the coordinate range the paths are drawn in; changing it crops or pads the
            // logo.
            builder.AddAttribute(2, "viewBox", "0 0 112 42");
            builder.AddAttribute(3, "fill", "none");
            // role and aria-label let screen readers announce the logo as one image instead of a
            // group of shapes.
            builder.AddAttribute(4, "role", "img");
            builder.AddAttribute(5, "aria-label", "Bravomart");
            builder.AddAttribute(6, "xmlns", "http://www.w3.org/2000/svg");
            // AddMarkupContent inserts these strings as raw markup without escaping, so they must
            // stay well-formed SVG.
            builder.AddMarkupContent(7, Paths);
            builder.AddMarkupContent(8, Gradients);
            builder.CloseElement();
        }
    }
}
