// Stand-in for the Blazorise component library (paid licence, not obtainable here): the colour
// classes, enums, fluent builders and services that SharedUI uses. Each value turns into the CSS
// class that wwwroot/blazorise.css styles.
using System.Globalization;

namespace Blazorise
{
    public record TextColor(string Class)
    {
        public static readonly TextColor Light = new("text-light"), Warning = new("text-warning"), Dark = new("text-dark"),
            Primary = new("text-primary"), Success = new("text-success"), Danger = new("text-danger"), White50 = new("text-white-50");
    }

    public record Background(string Class)
    {
        public static readonly Background Dark = new("bg-dark"), Info = new("bg-info"), Light = new("bg-light"),
            None = new("bg-none"), Primary = new("bg-primary"), Secondary = new("bg-secondary");
    }

    public record Color(string Name)
    {
        public static readonly Color Danger = new("danger"), Info = new("info"), Light = new("light"),
            Primary = new("primary"), Secondary = new("secondary");
    }

    /// <summary>
    /// Blazorise's Size also has Default, Medium and ExtraLarge; this stub keeps only these three,
    /// numbered from zero.
    /// </summary>
    public enum Size { ExtraSmall, Small, Large }
    public enum IconSize { Large }
    /// <summary>
    /// Blazorise's HeadingSize runs from Is1 to Is6; this stub has only Is4 to Is6.
    /// </summary>
    public enum HeadingSize { Is4 = 4, Is5 = 5, Is6 = 6 }
    public enum TooltipPlacement { Top, Bottom }
    public enum Visibility { Default, Visible, Invisible }
    public enum TextWeight { Light, Bold }
    public enum Breakpoint { Desktop }
    public enum ThemeContrast { Dark }
    public enum BarMode { VerticalSmall }
    public enum BarCollapseMode { Small }
    public enum ListGroupMode { Static, Selectable }
    public enum MaskType { None, RegEx }
    public enum ValidationStatus { None, Success, Error }
    public enum IconName { ArrowDown = 12, ArrowUp = 15, Delete = 83, File = 107, Folder = 118, FolderPlus = 119, InfoCircle = 148, QuestionCircle = 149, Check = 150 }

    public class ValidatorEventArgs : EventArgs
    {
        public ValidatorEventArgs(object value) { Value = value; }
        public object Value { get; }
        public ValidationStatus Status { get; set; }
    }

    public class FileChangedEventArgs : EventArgs { }

    /// <summary>Injected by the pages; no member of it is used.</summary>
    public interface IVersionProvider { }
    public class VersionProvider : IVersionProvider { }

    // Fluent builders: each step appends to a copy, Class gives the CSS classes.
    public interface IFluentBorder
    {
        IFluentBorder Is0 { get; } IFluentBorder Is1 { get; } IFluentBorder Is2 { get; }
        IFluentBorder Dark { get; } IFluentBorder Light { get; } IFluentBorder Primary { get; } IFluentBorder Danger { get; }
        IFluentBorder OnAll { get; } IFluentBorder OnEnd { get; } IFluentBorder OnBottom { get; } IFluentBorder Rounded { get; }
        string Class { get; }
    }

    internal record FluentBorder(int? Width = null, string Side = null, string ColorName = null, bool IsRounded = false) : IFluentBorder
    {
        public IFluentBorder Is0 => this with { Width = 0 };
        public IFluentBorder Is1 => this with { Width = 1 };
        public IFluentBorder Is2 => this with { Width = 2 };
        public IFluentBorder Dark => this with { ColorName = "dark" };
        public IFluentBorder Light => this with { ColorName = "light" };
        public IFluentBorder Primary => this with { ColorName = "primary" };
        public IFluentBorder Danger => this with { ColorName = "danger" };
        public IFluentBorder OnAll => this with { Side = null };
        public IFluentBorder OnEnd => this with { Side = "end" };
        public IFluentBorder OnBottom => this with { Side = "bottom" };
        public IFluentBorder Rounded => this with { IsRounded = true };
        public string Class => string.Join(" ", new[]
        {
            Width == 0 ? "border-0" : Width == null ? null : Side == null ? $"border border-{Width}" : $"border-{Side} border-{Side}-{Width}",
            ColorName == null ? null : "border-" + ColorName,
            IsRounded ? "rounded" : null
        }.Where(c => c != null));
    }

    public static class Border
    {
        public static IFluentBorder Is0 => new FluentBorder().Is0;
        public static IFluentBorder Is1 => new FluentBorder().Is1;
        public static IFluentBorder Is2 => new FluentBorder().Is2;
        public static IFluentBorder Rounded => new FluentBorder().Rounded;
    }

    public interface IFluentSpacing
    {
        IFluentSpacing Is0 { get; } IFluentSpacing Is1 { get; } IFluentSpacing Is2 { get; } IFluentSpacing Is3 { get; }
        IFluentSpacing FromTop { get; } IFluentSpacing FromBottom { get; } IFluentSpacing FromStart { get; } IFluentSpacing FromEnd { get; }
        string Class { get; }
    }

    internal record FluentSpacing(string Prefix, string Done, int Size, string Side) : IFluentSpacing
    {
        private IFluentSpacing Next(int size) => new FluentSpacing(Prefix, Class, size, "");
        public IFluentSpacing Is0 => Next(0);
        public IFluentSpacing Is1 => Next(1);
        public IFluentSpacing Is2 => Next(2);
        public IFluentSpacing Is3 => Next(3);
        public IFluentSpacing FromTop => this with { Side = "t" };
        public IFluentSpacing FromBottom => this with { Side = "b" };
        public IFluentSpacing FromStart => this with { Side = "s" };
        public IFluentSpacing FromEnd => this with { Side = "e" };
        public string Class => (Done == null ? "" : Done + " ") + $"{Prefix}{Side}-{Size}";
    }

    /// <summary>
    /// Blazorise's Margin can start from Is0 to Is5 or Auto; this stub offers only Is0 as a start.
    /// </summary>
    public static class Margin
    {
        public static IFluentSpacing Is0 => new FluentSpacing("m", null, 0, "");
    }

    /// <summary>
    /// Blazorise's Padding can start from Is0 to Is5; this stub offers only Is2 and Is3 as starts.
    /// </summary>
    public static class Padding
    {
        public static IFluentSpacing Is2 => new FluentSpacing("p", null, 2, "");
        public static IFluentSpacing Is3 => new FluentSpacing("p", null, 3, "");
    }

    public interface IFluentPosition { string Class { get; } }

    public static class Position
    {
        private record FluentPosition(string Class) : IFluentPosition;
        public static IFluentPosition Relative => new FluentPosition("position-relative");
    }
}

namespace Blazorise.Localization
{
    public interface ITextLocalizerService
    {
        void ChangeLanguage(string cultureName);
    }

    /// <summary>Sets the culture that numbers and dates are shown in.</summary>
    public class TextLocalizerService : ITextLocalizerService
    {
        /// <summary>
        /// Only the current culture and UI culture are set here, unlike Blazorise's service, which
        /// also keeps the selected culture and raises its LocalizationChanged event.
        /// </summary>
        public void ChangeLanguage(string cultureName)
        {
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(cultureName);
        }
    }
}
