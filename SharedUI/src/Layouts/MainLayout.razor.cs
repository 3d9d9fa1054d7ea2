/*
 * Defines the application's page shell. It is a dark Blazorise Layout with a fixed header holding
 * HeaderMenu, a sider layout that puts SideMenu beside the routed page Body, and a fixed footer
 * holding FooterMenu. Before the first render, initialization switches the localizer's language to
 * en-US.
 */
using Blazorise;
using Blazorise.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUI.Components.Layout;

namespace SharedUI.Layouts
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject]
        protected ITextLocalizerService LocalizationService { get; set; }

        /// <summary>
        /// Selects the culture before calling the base method. Both tasks are already complete, so
        /// the first render already uses en-US text.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await SelectCulture( "en-US" );

            await base.OnInitializedAsync();
        }
        /// <summary>
        /// Synchronous despite returning a Task: the language change is done before
        /// Task.CompletedTask is returned. The null-conditional skips the change when
        /// LocalizationService is null.
        /// </summary>
        private Task SelectCulture( string name )
        {
            LocalizationService?.ChangeLanguage( name );

            return Task.CompletedTask;
        }

        /// <summary>
        /// The z-index values stack the parts: header 4, then footer 3, then the content layout 2,
        /// then the sider 1. The fixed header and footer therefore stay on top wherever they
        /// overlap scrolled content.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Blazorise.Layout>(0);
            __builder.AddAttribute(1, "Background", (Background)Background.Dark);
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder2)
            {
                __builder2.OpenComponent<Blazorise.LayoutHeader>(3);
                // A fixed header stays in place while the page scrolls, so the content below it
                // has to start lower.
                __builder2.AddAttribute(4, "Fixed", (object)(Boolean)true);
                __builder2.AddAttribute(5, "Style", "z-index:4;");
                __builder2.AddAttribute(6, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
                {
                    __builder3.OpenComponent<SharedUI.Components.Layout.HeaderMenu>(7);
                    __builder3.CloseComponent();
                });
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(8, "\r\n    ");
                __builder2.OpenComponent<Blazorise.Layout>(9);
                __builder2.AddAttribute(10, "Sider", (object)(Boolean)true);
                // Starts the sider and content 47px down, leaving room for the fixed header above
                // them.
                __builder2.AddAttribute(11, "Style", "margin-top:47px; margin-bottom:0px;");
                __builder2.AddAttribute(12, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
                {
                    __builder3.OpenComponent<Blazorise.LayoutSider>(13);
                    __builder3.AddAttribute(14, "Style", "z-index:1;");
                    __builder3.AddAttribute(15, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        __builder4.OpenComponent<Blazorise.LayoutSiderContent>(16);
                        __builder4.AddAttribute(17, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                        {
                            // SideMenu renders and manages its own highlighting; this layout
                            // passes it no parameters.
                            __builder5.OpenComponent<SharedUI.Components.Layout.SideMenu>(18);
                            __builder5.CloseComponent();
                        });
                        __builder4.CloseComponent();
                    });
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(19, "\r\n        ");
                    __builder3.OpenComponent<Blazorise.Layout>(20);
                    __builder3.AddAttribute(21, "Style", "z-index:2;");
                    __builder3.AddAttribute(22, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder4)
                    {
                        __builder4.OpenComponent<Blazorise.LayoutContent>(23);
                        // Adds padding on the end side (Is3) and on top (Is1) around the routed
                        // page.
                        __builder4.AddAttribute(24, "Padding", global::Blazorise.Padding.Is3.FromEnd.Is1.FromTop);
                        __builder4.AddAttribute(25, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder5)
                        {
                            // Body is the page the router picked for the current URL, rendered
                            // inside the padded content area.
                            __builder5.AddContent(26, this.Body);
                        });
                        __builder4.CloseComponent();
                    });
                    __builder3.CloseComponent();
                });
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(27, "\r\n    ");
                __builder2.OpenComponent<Blazorise.LayoutFooter>(28);
                __builder2.AddAttribute(29, "Fixed", (object)(Boolean)true);
                __builder2.AddAttribute(30, "Style", "z-index:3;");
                __builder2.AddAttribute(31, "ChildContent", (RenderFragment)delegate (RenderTreeBuilder __builder3)
                {
                    __builder3.OpenComponent<SharedUI.Components.Layout.FooterMenu>(32);
                    __builder3.CloseComponent();
                });
                __builder2.CloseComponent();
            });
            __builder.CloseComponent();
        }
    }
}
