// Stand-in for the Blazorise component library (paid licence, not obtainable here): the components
// SharedUI uses, each rendering plain HTML from its parameters with the classes of wwwroot/blazorise.css.
// Modal, Dropdown, Tabs, ListGroup and Validation share their state with their parts by cascading.
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise
{
    public abstract class BaseComponent : ComponentBase
    {
        [Parameter] public string Class { get; set; }
        [Parameter] public string Style { get; set; }
        [Parameter] public TextColor TextColor { get; set; }
        [Parameter] public Background Background { get; set; }
        [Parameter] public IFluentBorder Border { get; set; }
        [Parameter] public IFluentSpacing Margin { get; set; }
        [Parameter] public IFluentSpacing Padding { get; set; }
        [Parameter] public IFluentPosition Position { get; set; }
        [Parameter] public Visibility Visibility { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        protected virtual string Tag => "div";
        protected virtual string OwnClass => null;

        protected string Classes => string.Join(" ", new[] { OwnClass, Class, TextColor?.Class, Background?.Class, Border?.Class,
            Margin?.Class, Padding?.Class, Position?.Class, Visibility == Visibility.Invisible ? "invisible" : null }.Where(c => !string.IsNullOrEmpty(c)));

        /// <summary>Adds the element's own attributes and handlers (sequence numbers 4 to 19).</summary>
        protected virtual void AddOwnAttributes(RenderTreeBuilder b) { }

        protected virtual void AddContent(RenderTreeBuilder b) => b.AddContent(20, ChildContent);

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, Tag);
            b.AddMultipleAttributes(1, Attributes);
            b.AddAttribute(2, "class", Classes);
            b.AddAttribute(3, "style", Style);
            AddOwnAttributes(b);
            AddContent(b);
            b.CloseElement();
        }

        protected static void Cascade<T>(RenderTreeBuilder b, int seq, T value, RenderFragment content)
        {
            b.OpenComponent<CascadingValue<T>>(seq);
            b.AddAttribute(seq + 1, "Value", value);
            b.AddAttribute(seq + 2, "ChildContent", content);
            b.CloseComponent();
        }

        protected static string Invariant(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public class Div : BaseComponent { }
    public class Text : BaseComponent { protected override string Tag => "span"; }
    public class Paragraph : BaseComponent { protected override string Tag => "p"; }
    public class Code : BaseComponent { protected override string Tag => "code"; }
    public class Divider : BaseComponent { protected override string Tag => "hr"; }
    public class Row : BaseComponent { protected override string OwnClass => "row"; }
    public class Buttons : BaseComponent { protected override string OwnClass => "btn-group"; }
    public class CardDeck : BaseComponent { protected override string OwnClass => "card-deck"; }
    public class Card : BaseComponent { protected override string OwnClass => "card"; }
    public class CardBody : BaseComponent { protected override string OwnClass => "card-body"; }
    public class CardSubtitle : BaseComponent { protected override string Tag => "h6"; protected override string OwnClass => "card-subtitle"; }
    public class Field : BaseComponent { protected override string OwnClass => "field"; }
    public class FieldLabel : BaseComponent { protected override string Tag => "label"; }
    public class Feedback : BaseComponent { }
    public class ModalHeader : BaseComponent { protected override string OwnClass => "modal-header"; }
    public class ModalTitle : BaseComponent { protected override string Tag => "h5"; protected override string OwnClass => "modal-title"; }
    public class ModalBody : BaseComponent { protected override string OwnClass => "modal-body"; }
    public class ModalFooter : BaseComponent { protected override string OwnClass => "modal-footer"; }
    public class LayoutSider : BaseComponent { protected override string Tag => "aside"; protected override string OwnClass => "layout-sider"; }
    public class LayoutSiderContent : BaseComponent { }
    public class LayoutContent : BaseComponent { protected override string Tag => "main"; protected override string OwnClass => "layout-content"; }
    public class BarMenu : BaseComponent { protected override string OwnClass => "bar-menu"; }
    public class BarStart : BaseComponent { }
    public class BarItem : BaseComponent { protected override string OwnClass => "bar-item"; }

    public class Heading : BaseComponent
    {
        [Parameter] public HeadingSize Size { get; set; } = HeadingSize.Is5;
        protected override string Tag => "h" + (int)Size;
    }

    public class Layout : BaseComponent
    {
        [Parameter] public bool Sider { get; set; }
        protected override string OwnClass => Sider ? "layout layout-has-sider" : "layout";
    }

    public class LayoutHeader : BaseComponent
    {
        [Parameter] public bool Fixed { get; set; }
        protected override string Tag => "header";
        protected override string OwnClass => Fixed ? "layout-header fixed-top" : "layout-header";
    }

    public class LayoutFooter : BaseComponent
    {
        [Parameter] public bool Fixed { get; set; }
        protected override string Tag => "footer";
        protected override string OwnClass => Fixed ? "layout-footer fixed-bottom" : "layout-footer";
    }

    /// <summary>A vertical menu bar; Visible false means collapsed to its icons.</summary>
    public class Bar : BaseComponent
    {
        [Parameter] public Breakpoint Breakpoint { get; set; }
        [Parameter] public Breakpoint NavigationBreakpoint { get; set; }
        [Parameter] public ThemeContrast ThemeContrast { get; set; }
        [Parameter] public BarMode Mode { get; set; }
        [Parameter] public BarCollapseMode CollapseMode { get; set; }
        [Parameter] public bool Visible { get; set; } = true;
        protected override string Tag => "nav";
        protected override string OwnClass => Visible ? "bar" : "bar bar-collapsed";
    }

    public class BarLink : BaseComponent
    {
        [Parameter] public string To { get; set; }
        protected override string Tag => "a";
        protected override string OwnClass => "bar-link";
        protected override void AddOwnAttributes(RenderTreeBuilder b) => b.AddAttribute(4, "href", To);
    }

    public class BarIcon : BaseComponent
    {
        [Parameter] public RenderFragment IconName { get; set; }
        [Parameter] public TextWeight TextWeight { get; set; }
        protected override string Tag => "span";
        protected override string OwnClass => TextWeight == TextWeight.Bold ? "bar-icon fw-bold" : "bar-icon fw-light";
        protected override void AddContent(RenderTreeBuilder b) => b.AddContent(20, IconName);
    }

    public class Badge : BaseComponent
    {
        [Parameter] public Color Color { get; set; }
        [Parameter] public bool Pill { get; set; }
        protected override string Tag => "span";
        protected override string OwnClass => "badge" + (Color == null ? "" : " bg-" + Color.Name) + (Pill ? " rounded-pill" : "");
    }

    public class Alert : BaseComponent
    {
        [Parameter] public bool Visible { get; set; }
        protected override string OwnClass => "alert";
        protected override void BuildRenderTree(RenderTreeBuilder b) { if (Visible) base.BuildRenderTree(b); }
    }

    public class Image : BaseComponent
    {
        [Parameter] public string Source { get; set; }
        protected override string Tag => "img";
        protected override void AddOwnAttributes(RenderTreeBuilder b) => b.AddAttribute(4, "src", Source);
        protected override void AddContent(RenderTreeBuilder b) { }
    }

    public class CardImage : Image { protected override string OwnClass => "card-img"; }

    public class Icon : BaseComponent
    {
        /// <summary>
        /// Blazorise turns an IconName into the class of a configured icon font. This stub writes a
        /// Unicode character from this table instead, and a name missing from the table renders an
        /// empty element.
        /// </summary>
        private static readonly Dictionary<IconName, string> Glyphs = new()
        {
            [IconName.ArrowDown] = "\u2193", [IconName.ArrowUp] = "\u2191", [IconName.Delete] = "\u2716", [IconName.File] = "\u25A1",
            [IconName.Folder] = "\u25A0", [IconName.FolderPlus] = "+", [IconName.InfoCircle] = "\u24D8",
            [IconName.QuestionCircle] = "?", [IconName.Check] = "\u2714"
        };
        [Parameter] public IconName Name { get; set; }
        [Parameter] public IconSize? IconSize { get; set; }
        protected override string Tag => "i";
        protected override string OwnClass => IconSize == null ? "icon" : "icon icon-lg";
        protected override void AddContent(RenderTreeBuilder b) => b.AddContent(20, Glyphs.GetValueOrDefault(Name));
    }

    public class Anchor : BaseComponent
    {
        [Parameter] public string To { get; set; }
        [Parameter] public EventCallback Clicked { get; set; }
        protected override string Tag => "a";
        protected override string OwnClass => "anchor";
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            if (To != null) b.AddAttribute(4, "href", To);
            if (Clicked.HasDelegate) b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Clicked.InvokeAsync()));
        }
    }

    public class Button : BaseComponent
    {
        [Parameter] public Color Color { get; set; }
        [Parameter] public Size? Size { get; set; }
        [Parameter] public bool Block { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> Clicked { get; set; }
        public ElementReference ElementRef { get; private set; }
        protected override string Tag => "button";
        protected override string OwnClass => "btn" + (Color == null ? "" : " btn-" + Color.Name) + (Block ? " w-100" : "") +
            (Size == Blazorise.Size.ExtraSmall ? " btn-xs" : Size == Blazorise.Size.Small ? " btn-sm" : Size == Blazorise.Size.Large ? " btn-lg" : "");
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "disabled", Disabled);
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Clicked.InvokeAsync(e)));
            b.AddElementReferenceCapture(7, r => ElementRef = r);
        }
    }

    /// <summary>Shows the text (which may hold markup) when the pointer rests on the content.</summary>
    public class Tooltip : BaseComponent
    {
        [Parameter] public string Text { get; set; }
        [Parameter] public TooltipPlacement Placement { get; set; }
        protected override string OwnClass => "b-tooltip";
        protected override void AddContent(RenderTreeBuilder b)
        {
            b.AddContent(20, ChildContent);
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", Placement == TooltipPlacement.Bottom ? "b-tooltip-text b-tooltip-bottom" : "b-tooltip-text");
            b.AddContent(23, new MarkupString(Text ?? ""));
            b.CloseElement();
        }
    }

    /// <summary>
    /// Unlike Blazorise's Modal, this one has no Show method and renders no backdrop element. It
    /// opens only through Visible and closes through Visible or Hide.
    /// </summary>
    public class Modal : BaseComponent
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        protected override string OwnClass => Visible ? "modal show" : "modal";
        protected override void AddContent(RenderTreeBuilder b) => Cascade(b, 20, this, ChildContent);

        public async Task Hide()
        {
            Visible = false;
            await VisibleChanged.InvokeAsync(false);
            StateHasChanged();
        }
    }

    public class ModalContent : BaseComponent
    {
        [Parameter] public bool Centered { get; set; }
        protected override string OwnClass => "modal-content";
        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(20, "div");
            b.AddAttribute(21, "class", Centered ? "modal-dialog modal-dialog-centered" : "modal-dialog");
            base.BuildRenderTree(b);
            b.CloseElement();
        }
    }

    public class CloseButton : BaseComponent
    {
        [CascadingParameter] public Modal Modal { get; set; }
        protected override string Tag => "button";
        protected override string OwnClass => "btn-close";
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Modal?.Hide()));
        }
        protected override void AddContent(RenderTreeBuilder b) => b.AddContent(20, "\u00D7");
    }

    /// <summary>
    /// Blazorise also closes an open dropdown on a click outside it. Here it closes only through
    /// its toggle, a DropdownItem or a call to Toggle(false).
    /// </summary>
    public class Dropdown : BaseComponent
    {
        [Parameter] public bool Disabled { get; set; }
        public bool Open { get; private set; }
        protected override string OwnClass => "dropdown";
        protected override void AddContent(RenderTreeBuilder b) => Cascade(b, 20, this, ChildContent);

        public void Toggle(bool open)
        {
            Open = open && !Disabled;
            StateHasChanged();
        }
    }

    public class DropdownToggle : BaseComponent
    {
        [CascadingParameter] public Dropdown Dropdown { get; set; }
        [Parameter] public Color Color { get; set; }
        [Parameter] public Size? Size { get; set; }
        protected override string Tag => "button";
        protected override string OwnClass => "btn dropdown-toggle" + (Color == null ? "" : " btn-" + Color.Name) + (Size == null ? "" : " btn-sm");
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "disabled", Dropdown?.Disabled ?? false);
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dropdown?.Toggle(!Dropdown.Open)));
        }
    }

    public class DropdownMenu : BaseComponent
    {
        [CascadingParameter] public Dropdown Dropdown { get; set; }
        [Parameter] public string MaxMenuHeight { get; set; }
        protected override string OwnClass => "dropdown-menu";
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            if (MaxMenuHeight != null) b.AddAttribute(4, "style", $"max-height:{MaxMenuHeight}; overflow-y:auto; {Style}");
        }
        protected override void BuildRenderTree(RenderTreeBuilder b) { if (Dropdown?.Open == true) base.BuildRenderTree(b); }
    }

    public class DropdownItem : BaseComponent
    {
        [CascadingParameter] public Dropdown Dropdown { get; set; }
        [Parameter] public EventCallback<object> Clicked { get; set; }
        protected override string Tag => "button";
        protected override string OwnClass => "dropdown-item";
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            b.AddAttribute(4, "type", "button");
            b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
            {
                Dropdown?.Toggle(false);
                await Clicked.InvokeAsync(null);
            }));
        }
    }

    public class DropdownDivider : BaseComponent { protected override string Tag => "hr"; protected override string OwnClass => "dropdown-divider"; }

    public class Tabs : BaseComponent
    {
        [Parameter] public string SelectedTab { get; set; }
        [Parameter] public EventCallback<string> SelectedTabChanged { get; set; }
        [Parameter] public bool Pills { get; set; }
        [Parameter] public RenderFragment Items { get; set; }
        [Parameter] public RenderFragment Content { get; set; }
        protected override string OwnClass => "tabs";
        protected override void AddContent(RenderTreeBuilder b) => Cascade<Tabs>(b, 20, this, c =>
        {
            c.OpenElement(0, "ul");
            c.AddAttribute(1, "class", Pills ? "nav nav-pills" : "nav nav-tabs");
            c.AddContent(2, Items);
            c.CloseElement();
            c.OpenElement(3, "div");
            c.AddAttribute(4, "class", "tab-content");
            c.AddContent(5, Content);
            c.CloseElement();
        });

        public async Task Select(string name)
        {
            SelectedTab = name;
            await SelectedTabChanged.InvokeAsync(name);
            StateHasChanged();
        }
    }

    public class Tab : BaseComponent
    {
        [CascadingParameter] public Tabs Tabs { get; set; }
        [Parameter] public string Name { get; set; }
        protected override string Tag => "li";
        protected override string OwnClass => "nav-item";
        protected override void AddContent(RenderTreeBuilder b)
        {
            b.OpenElement(21, "a");
            b.AddAttribute(22, "class", Tabs?.SelectedTab == Name ? "nav-link active" : "nav-link");
            b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Tabs?.Select(Name)));
            b.AddContent(24, ChildContent);
            b.CloseElement();
        }
    }

    public class TabPanel : BaseComponent
    {
        [CascadingParameter] public Tabs Tabs { get; set; }
        [Parameter] public string Name { get; set; }
        protected override string OwnClass => "tab-pane";
        /// <summary>
        /// Only the selected panel is rendered here, so components in other panels are removed and
        /// lose their state on each switch. Blazorise's default tab render mode keeps every panel
        /// rendered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder b) { if (Tabs?.SelectedTab == Name) base.BuildRenderTree(b); }
    }

    public class ListGroup : BaseComponent
    {
        [Parameter] public ListGroupMode Mode { get; set; }
        [Parameter] public string SelectedItem { get; set; }
        [Parameter] public EventCallback<string> SelectedItemChanged { get; set; }
        protected override string Tag => "ul";
        protected override string OwnClass => "list-group";
        protected override void AddContent(RenderTreeBuilder b) => Cascade(b, 20, this, ChildContent);

        public async Task Select(string name)
        {
            if (Mode != ListGroupMode.Selectable) return;
            SelectedItem = name;
            await SelectedItemChanged.InvokeAsync(name);
            StateHasChanged();
        }
    }

    public class ListGroupItem : BaseComponent
    {
        [CascadingParameter] public ListGroup ListGroup { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public Color Color { get; set; }
        protected override string Tag => "li";
        protected override string OwnClass => "list-group-item" + (Color == null ? "" : " list-group-item-" + Color.Name) +
            (Name != null && ListGroup?.SelectedItem == Name ? " active" : "");
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            // Selects the item first, then runs the onclick the caller gave.
            object onclick = Attributes?.GetValueOrDefault("onclick");
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async e =>
            {
                if (ListGroup != null) await ListGroup.Select(Name);
                if (onclick is EventCallback<MouseEventArgs> callback) await callback.InvokeAsync(e);
            }));
        }
    }

    /// <summary>A text box; with MaskType.RegEx an input that does not match EditMask is refused.</summary>
    public class TextEdit : BaseComponent
    {
        private string _text;
        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public MaskType MaskType { get; set; }
        [Parameter] public string EditMask { get; set; }
        [Parameter] public bool Autofocus { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public Color Color { get; set; }
        public ElementReference ElementRef { get; private set; }
        protected override string Tag => "input";
        protected override string OwnClass => "form-control";
        protected override void OnParametersSet() => _text = Text;
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            b.AddAttribute(4, "value", _text);
            b.AddAttribute(5, "disabled", Disabled);
            b.AddAttribute(6, "autofocus", Autofocus);
            b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
            {
                string text = e.Value?.ToString() ?? "";
                if (MaskType == MaskType.RegEx && EditMask != null && !Regex.IsMatch(text, EditMask)) return;
                _text = text;
                await TextChanged.InvokeAsync(text);
            }));
            b.AddElementReferenceCapture(8, r => ElementRef = r);
        }
        protected override void AddContent(RenderTreeBuilder b) { }
    }

    /// <summary>
    /// Blazorise's NumericEdit has Min, Max, Step and Decimals parameters, which are missing here.
    /// Values given for them fall into Attributes and reach the input as plain HTML attributes.
    /// </summary>
    public class NumericEdit<TValue> : BaseComponent
    {
        [CascadingParameter] public Validation Validation { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public string Placeholder { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            b.AddMultipleAttributes(1, Attributes);
            b.AddAttribute(2, "class", "form-control " + Classes);
            b.AddAttribute(3, "type", "number");
            b.AddAttribute(4, "value", Invariant(Value));
            b.AddAttribute(5, "placeholder", Placeholder);
            b.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, async e =>
            {
                BindConverter.TryConvertTo(e.Value?.ToString(), CultureInfo.InvariantCulture, out TValue value);
                Value = value;
                await ValueChanged.InvokeAsync(value);
                Validation?.Validate(value);
            }));
            b.CloseElement();
            b.AddContent(7, ChildContent);
        }
    }

    public class Slider<TValue> : BaseComponent
    {
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public TValue Min { get; set; }
        [Parameter] public TValue Max { get; set; }
        [Parameter] public TValue Step { get; set; }
        [Parameter] public bool Disabled { get; set; }
        protected override string Tag => "input";
        protected override string OwnClass => "form-range";
        protected override void AddOwnAttributes(RenderTreeBuilder b)
        {
            b.AddAttribute(4, "type", "range");
            b.AddAttribute(5, "min", Invariant(Min));
            b.AddAttribute(6, "max", Invariant(Max));
            b.AddAttribute(7, "step", Invariant(Step));
            b.AddAttribute(8, "value", Invariant(Value));
            b.AddAttribute(9, "disabled", Disabled);
            b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                BindConverter.TryConvertTo(e.Value?.ToString(), CultureInfo.InvariantCulture, out TValue value) ? ValueChanged.InvokeAsync(value) : Task.CompletedTask));
        }
        protected override void AddContent(RenderTreeBuilder b) { }
    }

    public class Switch<TValue> : BaseComponent
    {
        [Parameter] public TValue Checked { get; set; }
        [Parameter] public EventCallback<TValue> CheckedChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> CheckedExpression { get; set; }
        [Parameter] public bool Disabled { get; set; }
        protected override string OwnClass => "form-switch";
        protected override void AddContent(RenderTreeBuilder b)
        {
            b.OpenElement(21, "input");
            b.AddAttribute(22, "type", "checkbox");
            b.AddAttribute(23, "checked", Checked is true);
            b.AddAttribute(24, "disabled", Disabled);
            b.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CheckedChanged.InvokeAsync((TValue)(object)(e.Value is true))));
            b.CloseElement();
            b.AddContent(26, ChildContent);
        }
    }

    /// <summary>Runs Validator on the value its input reports, and on ValidateAll of the Validations around it.</summary>
    public class Validation : ComponentBase
    {
        private object _value;
        [CascadingParameter] public Validations Validations { get; set; }
        [Parameter] public Action<ValidatorEventArgs> Validator { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        public ValidationStatus Status { get; private set; }
        protected override void OnInitialized() => Validations?.Add(this);

        /// <summary>
        /// Only NumericEdit reports its value here. A TextEdit or other input inside a Validation
        /// never calls Validate, so its Validator runs only from ValidateAll and then gets the last
        /// reported value, null at first. Blazorise validates text and other inputs as they change.
        /// </summary>
        public ValidationStatus Validate(object value)
        {
            _value = value;
            ValidatorEventArgs e = new ValidatorEventArgs(value);
            Validator?.Invoke(e);
            Status = e.Status;
            InvokeAsync(StateHasChanged);
            return Status;
        }

        public ValidationStatus Validate() => Validate(_value);

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenComponent<CascadingValue<Validation>>(0);
            b.AddAttribute(1, "Value", this);
            b.AddAttribute(2, "ChildContent", ChildContent);
            b.CloseComponent();
        }
    }

    public class Validations : ComponentBase
    {
        private readonly List<Validation> _validations = new();
        [Parameter] public RenderFragment ChildContent { get; set; }
        internal void Add(Validation validation) => _validations.Add(validation);

        public Task<bool> ValidateAll() => Task.FromResult(_validations.Select(v => v.Validate()).ToList().All(s => s != ValidationStatus.Error));

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenComponent<CascadingValue<Validations>>(0);
            b.AddAttribute(1, "Value", this);
            b.AddAttribute(2, "ChildContent", ChildContent);
            b.CloseComponent();
        }
    }

    public class ValidationError : BaseComponent
    {
        [CascadingParameter] public Validation Validation { get; set; }
        protected override string OwnClass => "invalid-feedback";
        protected override void BuildRenderTree(RenderTreeBuilder b) { if (Validation?.Status == ValidationStatus.Error) base.BuildRenderTree(b); }
    }
}
