/*
 * Shows the service agreement popup. On initialization it loads the agreement fragments and the
 * payment-system text from IUserAgreementProvider, then builds its render tree by hand.
 * BuildRenderTree cascades ComponentParams into PopupServicePageLayout, and the layout's body
 * fills named header, sub-header, info and footer sections. The body also shows the fragments,
 * joined under one #text element, inside a ScrollablePages pager through Virtualize. The pager
 * reports through UpdatePrev and UpdateNext whether it can scroll back or forward, and those flags
 * decide whether the footer's back and next buttons are hidden. Link fragments open a QR popup
 * through UIManager.
 */
using Interfaces.Certificates;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Galdelin.Kiosk.App.BlazorApp.Components.Base.CascadingParameters;
using Galdelin.Kiosk.App.BlazorApp.Components.Buttons;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents.Translator;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup;
using Galdelin.Kiosk.App.BlazorApp.Components.Layout.Popup.Headers;
using Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.Base;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.CallCenter;
using Galdelin.Kiosk.App.BlazorApp.Components.Primitives.ScrollablePagesComponent;
using Galdelin.Kiosk.App.BlazorApp.Helpers;
using Galdelin.Kiosk.App.BlazorApp.Providers.Interfaces;
using Galdelin.Kiosk.CommonExtentions.ExtensionHelpers;
using Galdelin.Kiosk.Interfaces.Providers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.App.BlazorApp.Components.MessageBoxes.OfferBox
{
	/// <summary>
	/// Every sequence number passed to a builder below is a fixed literal, unique across this
	/// component's own frames, so Blazor's diff matches frames by their position in the code on
	/// each re-render. Reusing or reordering these literals would make the diff pair up the wrong
	/// content.
	/// </summary>
	public class OfferPopup : PopupBase<OfferPopupModel>
	{
		/// <summary>
		/// Valueless attribute put on every element and markup string this popup emits, so the
		/// component's scoped style rules match them. Any new element or markup needs it too.
		/// </summary>
		private const string ScopeAttribute = "b-zhhc1mcu3r";

		[Inject]
		private IMediator Mediator { get; set; } = default!;

		[Inject]
		private ITerminalIdAccessor TerminalIdAccessor { get; set; } = default!;

		[Inject]
		public IKioskPropertyProvider KioskPropertyProvider { get; set; } = default!;

		[Inject]
		IUserAgreementProvider AgreementProvider { get; set; }

		/// <summary>
		/// Agreement content as a fragment tree. It is never null after initialization, so
		/// Virtualize always receives a list.
		/// </summary>
		protected List<Fragment> Fragments { get; private set; } = new List<Fragment>();

		protected string PaySystems { get; private set; }

		public string OfferText { get; private set; }

		/// <summary>
		/// Set by the reference capture in RenderBody and stays null until the first pager renders.
		/// </summary>
		protected ScrollablePages Pager { get; set; }

		/// <summary>
		/// Both flags start false, so the back and next buttons render hidden until a pager reports
		/// that it can scroll.
		/// </summary>
		protected bool CanPrev { get; set; } = false;

		protected bool CanNext { get; set; } = false;

		/// <summary>
		/// ScrollablePages invokes these through EventCallbacks whose receiver is this component,
		/// so Blazor re-renders the popup after each update and the footer button classes pick up
		/// the new flag.
		/// </summary>
		private void UpdatePrev(bool value) => CanPrev = value;
		private void UpdateNext(bool value) => CanNext = value;

		protected override Task OnInitializedAsync()
		{
			// Set before base initialization, so the layout receives it through the cascaded
			// ComponentParams.
			ComponentParams.UseTextHeader = true;

			OfferText = AgreementProvider.GetAgreementHtml();

			// The provider's fragments are joined under one #text element, so the body renders one
			// pager that pages through the whole text, also when it has several top-level nodes, as
			// terms that are not XML have (their lines split by <br/>). A null list from the provider
			// becomes an empty one, so that pager is empty.
			Fragments = [new ElementFragment("#text", new Dictionary<string, string>(), AgreementProvider.GetFragments() ?? new List<Fragment>())];

			PaySystems = AgreementProvider.GetPaySystems();

			return base.OnInitializedAsync();
		}

		/// <summary>
		/// Any exception from scrolling is swallowed. The finally re-renders in every case, so the
		/// footer reflects the current CanPrev and CanNext.
		/// </summary>
		private async Task OnBack() {
			try
			{
				await Pager?.ScrollPrev()?.InvokeNullable();
			}
			catch { }
			finally
			{
				StateHasChanged();
			}
		}

		/// <summary>
		/// Same flow as OnBack, in the forward direction.
		/// </summary>
		private async Task OnNext() {
			try
			{
				await Pager?.ScrollNext()?.InvokeNullable();
			}
			catch { }
			finally
			{
				StateHasChanged();
			}
		}

		/// <summary>
		/// The link is shown as a QR overlay through UIManager.
		/// </summary>
		void OnLinkClicked(LinkFragment link)
		{
			UIManager.ShowQRLinkPopupOverlay(link, 20);
		}

		/// <summary>
		/// Renders a list of fragments in order using one running counter. A #text element inlines
		/// its children as a nested fragment and emits no wrapper element.
		/// </summary>
		private RenderFragment RenderFragments(List<Fragment> frags)
		{
			return builder =>
			{
				var i = 0;
				foreach (var frag in frags)
				{
					if (frag is TextFragment text)
						builder.AddMarkupContent(i++, text.Text);
					else if (frag is LinkFragment link)
					{
						builder.OpenElement(i++, "a");
						builder.AddAttribute(i++, "style", "color:#009DD1;");
						builder.AddAttribute(i++, "onclick", EventCallback.Factory.Create(this, () => OnLinkClicked(link)));
						builder.AddContent(i++, link.Value);
						builder.CloseElement();
					}
					else if (frag is ElementFragment el)
					{
						if (el.TagName == "#text")
						{
							builder.AddContent(i++, RenderFragments(el.Children));
						}
						else
						{
							builder.OpenElement(i++, el.TagName);
							foreach (var attr in el.Attributes)
							{
								builder.AddAttribute(i++, attr.Key, attr.Value);
							}
							builder.AddContent(i++, RenderFragments(el.Children));
							builder.CloseElement();
						}
					}
				}
			};
		}

		/// <summary>
		/// Builds one fragment recursively. For example, an ElementFragment "p" with attribute
		/// class=x and children [text "A", link "B"] yields &lt;p class=x&gt;A&lt;a
		/// ...&gt;B&lt;/a&gt;&lt;/p&gt;, where the link's click opens the QR popup.
		/// </summary>
		private RenderFragment RenderFragment(Fragment frag)
		{
			return builder =>
			{
				var i = 0;

				// Text fragments go in as raw markup, so HTML tags inside Text become elements.
				// Link values go through AddContent and are rendered as plain text.
				if (frag is TextFragment text)
					builder.AddMarkupContent(i++, text.Text);
				else if (frag is LinkFragment link)
				{
					builder.OpenElement(i++, "a");
					builder.AddAttribute(i++, "style", "color:#009DD1;");
					builder.AddAttribute(i++, "onclick", EventCallback.Factory.Create(this, () => OnLinkClicked(link)));
					builder.AddContent(i++, link.Value);
					builder.CloseElement();
				}
				else if (frag is ElementFragment el)
				{
					// #text nodes are containers without a tag of their own, so their children are
					// emitted in place.
					if (el.TagName == "#text")
					{
						foreach (var child in el.Children)
						{
							// Each child is added as a nested RenderFragment, which opens its own
							// region. Its counter restarting at 0 therefore does not collide with
							// this one.
							builder.AddContent(i++, RenderFragment(child));
						}
					}
					else
					{
						builder.OpenElement(i++, el.TagName);
						foreach (var attr in el.Attributes)
						{
							builder.AddAttribute(i++, attr.Key, attr.Value);
						}
						foreach (var child in el.Children)
						{
							builder.AddContent(i++, RenderFragment(child));
						}
						builder.CloseElement();
					}
				}
			};
		}

		/// <summary>
		/// Wraps everything in a scoped div and cascades ComponentParams under the name
		/// "ComponentParams", so layout and header components read the same settings this popup
		/// changed.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, ScopeAttribute);
			builder.OpenComponent<CascadingValue<ComponentParams>>(2);
			builder.AddComponentParameter(3, "Value", ComponentParams);
			builder.AddComponentParameter(4, "Name", "ComponentParams");
			builder.AddComponentParameter(5, "ChildContent", new RenderFragment(RenderLayout));
			builder.CloseComponent();
			builder.CloseElement();
		}

		private void RenderLayout(RenderTreeBuilder builder)
		{
			// The layout's close action and the footer's middle button both call OnClose.
			builder.OpenComponent<PopupServicePageLayout>(6);
			builder.AddComponentParameter(7, "OnCloseAction", EventCallback.Factory.Create(this, OnClose));
			builder.AddComponentParameter(8, "ContainerCSS", "container-agr-data");
			builder.AddComponentParameter(9, "ContentCSS", "content-agr-data");
			builder.AddComponentParameter(10, "Body", new RenderFragment(RenderBody));
			builder.CloseComponent();
		}

		private void RenderBody(RenderTreeBuilder builder)
		{
			// Each SectionContent fills the SectionOutlet with the same SectionId placed by the
			// layout or header. The order here does not decide where the content appears.
			builder.OpenComponent<SectionContent>(11);
			builder.AddComponentParameter(12, "SectionId", PopupServicePageLayout.FooterButtonsSection);
			builder.AddComponentParameter(13, "ChildContent", new RenderFragment(RenderFooterButtons));
			builder.CloseComponent();
			builder.AddMarkupContent(36, "\n\n");

			builder.OpenComponent<SectionContent>(37);
			builder.AddComponentParameter(38, "SectionId", PopupServiceHeader.HeaderServiceIconSection);
			builder.AddComponentParameter(39, "ChildContent", new RenderFragment(icon =>
			{
				icon.AddMarkupContent(40, "<div class=\"email-send-icon-image\" " + ScopeAttribute + "></div>");
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(41, "\n\n");

			builder.OpenComponent<SectionContent>(42);
			builder.AddComponentParameter(43, "SectionId", PopupServiceHeader.HeaderTextBlockSection);
			builder.AddComponentParameter(44, "ChildContent", new RenderFragment(header =>
			{
				// Each Translate receives a numeric Uid together with a DefaultValue. The header,
				// the labels and the buttons all follow this pattern.
				header.OpenComponent<Translate>(45);
				header.AddComponentParameter(46, "Uid", 1708);
				header.AddComponentParameter(47, "DefaultValue", "ПУБЛІЧНИЙ ДОГОВІР");
				header.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(48, "\n\n");

			builder.OpenComponent<SectionContent>(49);
			builder.AddComponentParameter(50, "SectionId", PopupServiceHeader.SubHeaderTextBlockSection);
			builder.AddComponentParameter(51, "ChildContent", new RenderFragment(RenderSubHeader));
			builder.CloseComponent();
			builder.AddMarkupContent(59, "\n\n");

			builder.OpenComponent<SectionContent>(60);
			builder.AddComponentParameter(61, "SectionId", PopupServicePageLayout.HeaderInfoBlockSection);
			builder.AddComponentParameter(62, "ChildContent", new RenderFragment(RenderHeaderInfo));
			builder.CloseComponent();
			builder.AddMarkupContent(87, "\n\n");

			builder.OpenElement(88, "div");
			builder.AddAttribute(89, "class", "content-block");
			builder.AddAttribute(90, ScopeAttribute);
			builder.AddMarkupContent(91, "<div class=\"header-separator\" " + ScopeAttribute + "></div>\n");
			builder.OpenElement(92, "div");
			builder.AddAttribute(93, "class", "stack-panel-vertical column-block");
			builder.AddAttribute(94, ScopeAttribute);
			// Virtualize renders only the items near the visible area. Each item becomes its own
			// ScrollablePages pager, 704px high; Fragments holds a single one.
			builder.OpenComponent<Virtualize<Fragment>>(95);
			builder.AddComponentParameter(96, "Items", Fragments);
			builder.AddComponentParameter(97, "ChildContent", new RenderFragment<Fragment>(frag => page =>
			{
				page.OpenComponent<ScrollablePages>(98);
				page.AddComponentParameter(99, "HeightPx", "704px");
				page.AddComponentParameter(100, "OnCanScrollPrevChanged", EventCallback.Factory.Create<bool>(this, UpdatePrev));
				page.AddComponentParameter(101, "OnCanScrollNextChanged", EventCallback.Factory.Create<bool>(this, UpdateNext));
				page.AddComponentParameter(102, "ChildContent", new RenderFragment(content =>
				{
					content.AddContent(103, RenderFragment(frag));
				}));
				// Keying by fragment keeps each pager instance tied to its fragment when
				// Virtualize changes which items are rendered.
				page.SetKey(frag);
				// Every rendered pager assigns itself here, so OnBack and OnNext act on the pager
				// captured last.
				page.AddComponentReferenceCapture(104, value => Pager = (ScrollablePages)value);
				page.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
		}

		private void RenderFooterButtons(RenderTreeBuilder builder)
		{
			builder.OpenComponent<MainButton>(14);
			builder.AddComponentParameter(15, "OnClickAction", EventCallback.Factory.Create(this, OnBack));
			// The visibility-hidden class is passed to IfFalse with CanPrev, so the back button's
			// class depends on whether the pager last reported an earlier page.
			builder.AddComponentParameter(16, "CssClass", CssHelper.Combine("btn-base btn-page-size btn-accent-0 btn-back-white-arrow", CssHelper.IfFalse(CanPrev, "visibility-hidden", null)));
			builder.AddComponentParameter(17, "ChildContent", new RenderFragment(text =>
			{
				text.OpenComponent<Translate>(18);
				text.AddComponentParameter(19, "Uid", 2571);
				text.AddComponentParameter(20, "DefaultValue", "НАЗАД");
				text.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(21, "\n");

			builder.OpenComponent<GreenBorderButton>(22);
			builder.AddComponentParameter(23, "OnClickAction", EventCallback.Factory.Create(this, OnClose));
			builder.AddComponentParameter(24, "ChildContent", new RenderFragment(text =>
			{
				text.OpenComponent<Translate>(25);
				text.AddComponentParameter(26, "Uid", 2569);
				text.AddComponentParameter(27, "DefaultValue", "ЗРОЗУМІЛО");
				text.CloseComponent();
			}));
			builder.CloseComponent();
			builder.AddMarkupContent(28, "\n");

			builder.OpenComponent<MainButton>(29);
			builder.AddComponentParameter(30, "OnClickAction", EventCallback.Factory.Create(this, OnNext));
			// Same rule for the next button, driven by CanNext.
			builder.AddComponentParameter(31, "CssClass", CssHelper.Combine("btn-base btn-page-size btn-green-next-border btn-next-white-arrow-typo btn-next-white-arrow", CssHelper.IfFalse(CanNext, "visibility-hidden", null)));
			builder.AddComponentParameter(32, "ChildContent", new RenderFragment(text =>
			{
				text.OpenComponent<Translate>(33);
				text.AddComponentParameter(34, "Uid", 2570);
				text.AddComponentParameter(35, "DefaultValue", "ВПЕРЕД");
				text.CloseComponent();
			}));
			builder.CloseComponent();
		}

		private void RenderSubHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(52, "span");
			builder.AddAttribute(53, ScopeAttribute);
			builder.OpenComponent<Translate>(54);
			builder.AddComponentParameter(55, "Uid", 2573);
			builder.AddComponentParameter(56, "DefaultValue", "Термінал №");
			builder.CloseComponent();
			builder.AddContent(57, " ");
			// TerminalId is read with null-conditional access, so a null accessor renders nothing
			// after the label and space.
			builder.AddContent(58, TerminalIdAccessor?.TerminalId);
			builder.CloseElement();
		}

		private void RenderHeaderInfo(RenderTreeBuilder builder)
		{
			builder.OpenElement(63, "div");
			builder.AddAttribute(64, "class", "stack-panel-horizontal header-info-offer");
			builder.AddAttribute(65, ScopeAttribute);

			builder.OpenElement(66, "div");
			builder.AddAttribute(67, "class", "ps-info");
			builder.AddAttribute(68, ScopeAttribute);
			builder.OpenElement(69, "p");
			builder.AddAttribute(70, ScopeAttribute);
			builder.OpenComponent<Translate>(71);
			builder.AddComponentParameter(72, "Uid", 2572);
			builder.AddComponentParameter(73, "DefaultValue", "Платіжні системи:");
			builder.CloseComponent();
			builder.AddContent(74, " ");
			// The provider's payment-system string is shown as plain text after the translated
			// label.
			builder.AddContent(75, PaySystems);
			builder.CloseElement();
			builder.AddMarkupContent(76, "\n<div class=\"logo-image logo-galdelin-white-image\" " + ScopeAttribute + "></div>");
			builder.CloseElement();
			builder.AddMarkupContent(77, "\n");

			builder.OpenElement(78, "div");
			builder.AddAttribute(79, "class", "call-block");
			builder.AddAttribute(80, ScopeAttribute);
			builder.OpenComponent<Translate>(81);
			builder.AddComponentParameter(82, "Uid", 1644);
			builder.AddComponentParameter(83, "DefaultValue", "Гаряча лінія");
			builder.AddComponentParameter(84, "CssClass", "ui-start-header-call-text");
			builder.CloseComponent();
			builder.AddMarkupContent(85, "\n");
			// The hotline number comes from CallCenterDisplayer, which receives no parameters
			// here.
			builder.OpenComponent<CallCenterDisplayer>(86);
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
		}
	}
}
