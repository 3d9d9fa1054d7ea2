/*
 * Renders a Blazorise dialog for browsing profile folders and .sqlite3 profile files, and for
 * creating, opening, saving, deleting or renaming them. It also renders a Yes/No prompt and an OK
 * notification, which share _promptTitle and _promptMessage. Each action becomes a ProfileCommands
 * value passed to the injected ViewModelService under Selection7ProfilesCommands; selections and
 * the name field are read and written through string keys. Property getters read during rendering
 * refresh cached fields that the click, key and focus handlers later use. One timer marshals
 * re-renders from view model events, and a second delays focusing a rename box until it has been
 * rendered.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedUI.Data;

namespace SharedUI.Components.Modals
{
    /// <summary>
    /// Implements IDisposable so that Dispose can stop both timers and detach OnChange from the two
    /// ViewModelService events. Without that, the service's event delegates would keep calling into
    /// a discarded component.
    /// </summary>
    public class ProfilesBrowser : ComponentBase, IDisposable
    {
        /// <summary>
        /// Visibility of the Yes/No prompt and of the OK notification. Each is set true by the
        /// handler that fills the shared title and message, and set false by that modal's buttons
        /// or its VisibleChanged callback.
        /// </summary>
        private bool _isPromptVisible = false;
        private bool _isNotificationVisible = false;

        /// <summary>
        /// Title, message and pending command shared by both secondary modals. The message is a
        /// MarkupString, so the line break tags in the constants render as breaks; the Generate
        /// methods HtmlEncode the names they join in. _promptCommand is what OnPromptConfirmed
        /// sends when Yes is clicked.
        /// </summary>
        private string? _promptTitle = null;
        private MarkupString _promptMessage = (MarkupString)"";
        private ViewModelService.ProfileCommands _promptCommand = 0;

        /// <summary>
        /// Cache of the name field, as last read from or written to the view model through
        /// ProfileName. ProfilesButtonDisabled, SendProfilesCommand, OnCreateSaveAs and
        /// GenerateMessageReplace read this field, not the property. They therefore see the value
        /// from the latest render or edit.
        /// </summary>
        private string? _profileName = null;
        /// <summary>
        /// Cached selections, refreshed whenever ProfilesSelectedItem is read during rendering and
        /// updated by the row click setters. An empty string means nothing of that kind is
        /// selected. A non-empty directory takes priority over the file for delete, rename and
        /// highlighting.
        /// </summary>
        private string? _profileSelectedDirectory = null;
        private string? _profileSelectedFile = null;
        /// <summary>
        /// Rename state. The ForRename fields hold the full list entry (file names keep .sqlite3)
        /// whose row is drawn as a TextEdit instead of a list item. The NewName fields are bound to
        /// those TextEdits. Starting a rename sets the other kind's ForRename field to empty, and
        /// each focus-out handler resets its own to leave edit mode.
        /// </summary>
        private string? _profilesFileForRename = null;
        private string? _profilesDirectoryForRename = null;
        private string? _profilesRenameDirectoryNewName = null;
        private string? _profilesRenameFileNewName = null;

        private Background? _lengthBackground = null;
        private IFluentBorder? _lengthBorder = null;
        /// <summary>
        /// References captured during rendering. OnRename focuses the two rename boxes, and the key
        /// handlers move focus to the name box or the main button. Each stays null until its
        /// element has been rendered.
        /// </summary>
        private TextEdit? _fileRenameTextEdit = null;
        private TextEdit? _directoryRenameTextEdit = null;
        private TextEdit? _newFileTextEdit = null;
        private Button? _mainButton = null;

        /// <summary>
        /// Message fragments that are concatenated with further text and rendered as markup. Each
        /// ends with a line break tag so the appended name or question starts on a new line.
        /// </summary>
        private const string PromptDeleteFile = "Are you sure you want to permanently delete this profile?<br />";
        private const string PromptDeleteFolder = "Are you sure you want to permanently delete this folder?<br />";
        private const string PromptOverwriteFile = "Do you want to replace it?<br />";

        private const string NotificationRenameFile = "There is already a file with the same name in this location.<br />";
        private const string NotificationRenameFolder = "There is already a folder with the same name in this location.<br />";

        /// <summary>
        /// Set by ProfilesStartRename and consumed by OnRename. OnRename clears each flag before
        /// focusing, so one request focuses a box at most once.
        /// </summary>
        private bool _directoryRenameTextEditFocus = false;
        private bool _fileRenameTextEditFocus = false;
        /// <summary>
        /// Both timers are created stopped in OnInitialized and armed for a single shot with
        /// Change: _timer at 0 ms by OnChange, _renameTimer at 100 ms by ProfilesStartRename. Their
        /// callbacks run on a thread-pool thread, outside the renderer's synchronization context.
        /// </summary>
        private System.Threading.Timer? _timer = null;
        private System.Threading.Timer? _renameTimer = null;
        /// <summary>
        /// The render tree dereferences this injected service with the null-forgiving operator. The
        /// event handlers and properties check it for null and skip their view model work when it
        /// is missing.
        /// </summary>
        [Inject] private ViewModelService? VM { get; set; } = null;
        [Inject] private NavigationManager? Navigation { get; set; } = null;

        /// <summary>
        /// Builds three sibling Modal components in order: the browser, the Yes/No prompt and the
        /// OK notification. The integer in each call is the static sequence number Blazor uses to
        /// diff render trees. Existing calls keep their numbers, and added calls need unused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            // Visibility is owned by the view model. VisibleChanged writes the Modal's new state
            // back, for example after its CloseButton is pressed, so the next render does not show
            // it again.
            builder.AddAttribute(1, "Visible", (object)VM!.IsProfilesVisible);
            builder.AddAttribute(2, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { VM!.IsProfilesVisible = visible; }));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ModalContent>(4);
                content.AddAttribute(5, "Centered", (object)true);
                content.AddAttribute(6, "Border", (object)(IFluentBorder)Border.Is1.Dark.OnAll);
                content.AddAttribute(7, "ChildContent", (RenderFragment)(sections =>
                {
                    sections.OpenComponent<ModalHeader>(8);
                    sections.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<ModalTitle>(10);
                        header.AddAttribute(11, "TextColor", (object)TextColor.Dark);
                        // The header follows VM.ProfilesType through ProfilesTitle, giving Create
                        // New Profile, Open Profile or Save As Profile, and an empty title for any
                        // other type.
                        header.AddAttribute(12, "ChildContent", (RenderFragment)(title => title.AddContent(13, ProfilesTitle)));
                        header.CloseComponent();
                        header.AddMarkupContent(14, "\r\n            ");
                        header.OpenComponent<CloseButton>(15);
                        header.CloseComponent();
                    }));
                    sections.CloseComponent();
                    sections.AddMarkupContent(16, "\r\n        ");
                    sections.OpenComponent<ModalBody>(17);
                    sections.AddAttribute(18, "TextColor", (object)TextColor.Dark);
                    sections.AddAttribute(19, "ChildContent", (RenderFragment)(body =>
                    {
                        body.OpenComponent<Div>(20);
                        body.AddAttribute(21, "Style", "display:inline-block");
                        body.AddAttribute(22, "ChildContent", (RenderFragment)(toolbar =>
                        {
                            toolbar.OpenComponent<Buttons>(23);
                            toolbar.AddAttribute(24, "ChildContent", (RenderFragment)(buttons =>
                            {
                                buttons.OpenComponent<Button>(25);
                                buttons.AddAttribute(26, "Color", (object)Color.Light);
                                buttons.AddAttribute(27, "Size", (object)Size.ExtraSmall);
                                // The up, go-to and new-folder buttons pass their command straight
                                // to the view model under Selection7ProfilesCommands, with no
                                // local check or prompt. Delete and rename go through OnDelete and
                                // ProfilesStartRename instead.
                                buttons.AddAttribute(28, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.UpDirectory); }));
                                buttons.AddAttribute(29, "ChildContent", (RenderFragment)(tip =>
                                {
                                    tip.OpenComponent<Tooltip>(30);
                                    tip.AddAttribute(31, "Text", "Go to parent directory");
                                    tip.AddAttribute(32, "ChildContent", (RenderFragment)(icon =>
                                    {
                                        icon.OpenComponent<Icon>(33);
                                        icon.AddAttribute(34, "Name", (object)(IconName)15);
                                        icon.AddAttribute(35, "IconSize", (object)IconSize.Large);
                                        icon.CloseComponent();
                                    }));
                                    tip.CloseComponent();
                                }));
                                buttons.CloseComponent();
                                buttons.AddMarkupContent(36, "\r\n                    ");
                                buttons.OpenComponent<Button>(37);
                                buttons.AddAttribute(38, "Color", (object)Color.Light);
                                buttons.AddAttribute(39, "Size", (object)Size.ExtraSmall);
                                buttons.AddAttribute(40, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.GotoDirectory); }));
                                buttons.AddAttribute(41, "ChildContent", (RenderFragment)(tip =>
                                {
                                    tip.OpenComponent<Tooltip>(42);
                                    tip.AddAttribute(43, "Text", "Go to selected directory");
                                    tip.AddAttribute(44, "ChildContent", (RenderFragment)(icon =>
                                    {
                                        icon.OpenComponent<Icon>(45);
                                        icon.AddAttribute(46, "Name", (object)(IconName)12);
                                        icon.AddAttribute(47, "IconSize", (object)IconSize.Large);
                                        icon.CloseComponent();
                                    }));
                                    tip.CloseComponent();
                                }));
                                buttons.CloseComponent();
                                buttons.AddMarkupContent(48, "\r\n                    ");
                                buttons.OpenComponent<Button>(49);
                                buttons.AddAttribute(50, "Color", (object)Color.Light);
                                buttons.AddAttribute(51, "Size", (object)Size.ExtraSmall);
                                buttons.AddAttribute(52, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.NewFolder); }));
                                buttons.AddAttribute(53, "ChildContent", (RenderFragment)(tip =>
                                {
                                    tip.OpenComponent<Tooltip>(54);
                                    tip.AddAttribute(55, "Text", "Create a new folder");
                                    tip.AddAttribute(56, "ChildContent", (RenderFragment)(icon =>
                                    {
                                        icon.OpenComponent<Icon>(57);
                                        icon.AddAttribute(58, "Name", (object)(IconName)119);
                                        icon.AddAttribute(59, "IconSize", (object)IconSize.Large);
                                        icon.CloseComponent();
                                    }));
                                    tip.CloseComponent();
                                }));
                                buttons.CloseComponent();
                                buttons.AddMarkupContent(60, "\r\n                    ");
                                buttons.OpenComponent<Button>(61);
                                buttons.AddAttribute(62, "Color", (object)Color.Light);
                                buttons.AddAttribute(63, "Size", (object)Size.ExtraSmall);
                                // Delete acts only through confirmation. OnDelete fills and opens
                                // the Yes/No prompt, and the Delete command is sent from
                                // OnPromptConfirmed.
                                buttons.AddAttribute(64, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
                                buttons.AddAttribute(65, "ChildContent", (RenderFragment)(tip =>
                                {
                                    tip.OpenComponent<Tooltip>(66);
                                    tip.AddAttribute(67, "Text", "Delete selected item");
                                    tip.AddAttribute(68, "ChildContent", (RenderFragment)(icon =>
                                    {
                                        icon.OpenComponent<Icon>(69);
                                        icon.AddAttribute(70, "Name", (object)(IconName)83);
                                        icon.AddAttribute(71, "IconSize", (object)IconSize.Large);
                                        icon.CloseComponent();
                                    }));
                                    tip.CloseComponent();
                                }));
                                buttons.CloseComponent();
                                buttons.AddMarkupContent(72, "\r\n                    ");
                                buttons.OpenComponent<Button>(73);
                                buttons.AddAttribute(74, "Color", (object)Color.Light);
                                buttons.AddAttribute(75, "Size", (object)Size.ExtraSmall);
                                // Rename only switches the selected row into an inline TextEdit.
                                // The rename itself is committed or abandoned when that box loses
                                // focus.
                                buttons.AddAttribute(76, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, ProfilesStartRename));
                                buttons.AddAttribute(77, "ChildContent", (RenderFragment)(tip =>
                                {
                                    tip.OpenComponent<Tooltip>(78);
                                    tip.AddAttribute(79, "Text", "Rename selected item");
                                    tip.AddAttribute(80, "ChildContent", (RenderFragment)(label =>
                                    {
                                        label.OpenComponent<Div>(81);
                                        label.AddAttribute(82, "Style", "margin-top:5px;");
                                        label.AddAttribute(83, "ChildContent", (RenderFragment)(text => text.AddContent(84, "Rename")));
                                        label.CloseComponent();
                                    }));
                                    tip.CloseComponent();
                                }));
                                buttons.CloseComponent();
                            }));
                            toolbar.CloseComponent();
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(85, "\r\n            ");
                        body.OpenComponent<Div>(86);
                        body.AddAttribute(87, "Style", "margin-top:5px; width:100%;");
                        // The current directory label is fetched from the view model under
                        // Label14ProfilesDirectory on every render.
                        body.AddAttribute(88, "ChildContent", (RenderFragment)(path => path.AddContent(89, VM!.GetText("Label14ProfilesDirectory"))));
                        body.CloseComponent();
                        body.AddMarkupContent(90, "\r\n            ");
                        body.OpenComponent<ListGroup>(91);
                        body.AddAttribute(92, "Mode", (object)ListGroupMode.Selectable);
                        body.AddAttribute(93, "Style", "margin-top:5px; height:300px; overflow-y:scroll;");
                        body.AddAttribute(94, "Border", (object)(IFluentBorder)Border.Is1.Dark.OnAll);
                        // Reading ProfilesSelectedItem here also refreshes
                        // _profileSelectedDirectory and _profileSelectedFile from the view model.
                        // OnDelete and ProfilesStartRename depend on those cached values when a
                        // toolbar button is clicked.
                        body.AddAttribute(95, "SelectedItem", ProfilesSelectedItem);
                        // The selection reported by the list goes to a setter that stores nothing.
                        // The view model's selection is changed by the per-row onclick handlers
                        // instead.
                        body.AddAttribute(96, "SelectedItemChanged", EventCallback.Factory.Create<string>(this, (string selected) => { ProfilesSelectedItem = selected; }));
                        body.AddAttribute(97, "ChildContent", (RenderFragment)(list =>
                        {
                            // Directories are listed before files. A directory equal to
                            // _profilesDirectoryForRename is drawn as an editable row with the
                            // folder icon. Every other directory becomes a ListGroupItem whose
                            // Name is the directory string, which SelectedItem is compared with.
                            foreach (string directory in VM!.GetSelectionItems("Selection4ProfilesDirectory"))
                            {
                                if (directory == _profilesDirectoryForRename)
                                {
                                    list.OpenComponent<Div>(98);
                                    list.AddAttribute(99, "ChildContent", (RenderFragment)(row =>
                                    {
                                        row.OpenComponent<Div>(100);
                                        row.AddAttribute(101, "Style", "display:inline-block; margin-left:16px;");
                                        row.AddAttribute(102, "ChildContent", (RenderFragment)(icon =>
                                        {
                                            icon.OpenComponent<Icon>(103);
                                            icon.AddAttribute(104, "Name", (object)(IconName)118);
                                            icon.AddAttribute(105, "IconSize", (object)IconSize.Large);
                                            icon.CloseComponent();
                                        }));
                                        row.CloseComponent();
                                        row.AddMarkupContent(106, "\r\n                                ");
                                        row.OpenComponent<Div>(107);
                                        row.AddAttribute(108, "Style", "display:inline-block;");
                                        row.AddAttribute(109, "ChildContent", (RenderFragment)(edit =>
                                        {
                                            edit.OpenComponent<TextEdit>(110);
                                            edit.AddAttribute(111, "Autofocus", (object)true);
                                            edit.AddAttribute(112, "MaskType", (object)MaskType.RegEx);
                                            // The mask allows 0 to 26 characters made of word
                                            // characters, hyphen, dot and space. A name such as
                                            // my-profile 2.bak matches, while a slash or a 27th
                                            // character does not.
                                            edit.AddAttribute(113, "EditMask", "^[\\w\\-. ]{0,26}$");
                                            // Losing focus runs OnDirectoryFocusOut, which commits
                                            // or abandons the rename. Pressing Enter only moves
                                            // focus elsewhere, and that triggers this same
                                            // handler.
                                            edit.AddAttribute(114, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnDirectoryFocusOut));
                                            edit.AddAttribute(115, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { DirectoryKeyPress(e); }));
                                            edit.AddAttribute(116, "Color", (object)Color.Light);
                                            edit.AddAttribute(117, "TextColor", (object)TextColor.Dark);
                                            edit.AddAttribute(118, "Style", "padding-left:0px; height:50px;");
                                            // The text starts as the name preloaded by
                                            // ProfilesStartRename and follows every edit through
                                            // TextChanged. OnDirectoryFocusOut reads the field
                                            // when the box loses focus.
                                            edit.AddAttribute(119, "Text", _profilesRenameDirectoryNewName);
                                            edit.AddAttribute(120, "TextChanged", EventCallback.Factory.Create<string>(this, (string newName) => { _profilesRenameDirectoryNewName = newName; }));
                                            edit.AddAttribute(121, "TextExpression", (Expression<Func<string>>)(() => _profilesRenameDirectoryNewName!));
                                            // OnRename focuses the captured instance after the
                                            // timer delay. The box does not exist before this
                                            // render, so the reference cannot be taken any
                                            // earlier.
                                            edit.AddComponentReferenceCapture(122, reference => { _directoryRenameTextEdit = (TextEdit)reference; });
                                            edit.CloseComponent();
                                        }));
                                        row.CloseComponent();
                                    }));
                                    list.CloseComponent();
                                }
                                else
                                {
                                    list.OpenComponent<ListGroupItem>(123);
                                    list.AddAttribute(124, "Name", directory);
                                    // A double click sends GotoDirectory. The click events that
                                    // come before a double click have already made this directory
                                    // the selection through onclick.
                                    list.AddAttribute(125, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.GotoDirectory); }));
                                    list.AddAttribute(126, "Color", (object)Color.Light);
                                    list.AddAttribute(127, "TextColor", (object)TextColor.Dark);
                                    // A click pushes this directory to the view model through the
                                    // ProfilesSelectedDirectory setter. The setter skips the call
                                    // when the value equals the cached one.
                                    list.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ProfilesSelectedDirectory = directory; }));
                                    list.AddAttribute(129, "ChildContent", (RenderFragment)(item =>
                                    {
                                        item.OpenComponent<Icon>(130);
                                        item.AddAttribute(131, "Name", (object)(IconName)118);
                                        item.AddAttribute(132, "IconSize", (object)IconSize.Large);
                                        item.CloseComponent();
                                        item.AddMarkupContent(133, "\r\n                            ");
                                        item.AddContent(134, directory);
                                    }));
                                    list.CloseComponent();
                                }
                            }

                            // Files follow directories, and only entries ending in .sqlite3 are
                            // shown. Other entries from Selection5ProfilesFile are not rendered.
                            foreach (string file in VM!.GetSelectionItems("Selection5ProfilesFile"))
                            {
                                if (file.EndsWith(".sqlite3"))
                                {
                                    // File rows compare the full name, extension included, with
                                    // _profilesFileForRename, which ProfilesStartRename sets from
                                    // the selected file.
                                    if (file == _profilesFileForRename)
                                    {
                                        list.OpenComponent<Div>(135);
                                        list.AddAttribute(136, "ChildContent", (RenderFragment)(row =>
                                        {
                                            row.OpenComponent<Div>(137);
                                            row.AddAttribute(138, "Style", "display:inline-block; margin-left:16px;");
                                            row.AddAttribute(139, "ChildContent", (RenderFragment)(icon =>
                                            {
                                                icon.OpenComponent<Icon>(140);
                                                icon.AddAttribute(141, "Name", (object)(IconName)107);
                                                icon.AddAttribute(142, "IconSize", (object)IconSize.Large);
                                                icon.CloseComponent();
                                            }));
                                            row.CloseComponent();
                                            row.AddMarkupContent(143, "\r\n                                ");
                                            row.OpenComponent<Div>(144);
                                            row.AddAttribute(145, "Style", "display:inline-block;");
                                            row.AddAttribute(146, "ChildContent", (RenderFragment)(edit =>
                                            {
                                                edit.OpenComponent<TextEdit>(147);
                                                edit.AddAttribute(148, "Autofocus", (object)true);
                                                edit.AddAttribute(149, "MaskType", (object)MaskType.RegEx);
                                                edit.AddAttribute(150, "EditMask", "^[\\w\\-. ]{0,26}$");
                                                edit.AddAttribute(151, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnFileFocusOut));
                                                edit.AddAttribute(152, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { FileKeyPress(e); }));
                                                edit.AddAttribute(153, "Color", (object)Color.Light);
                                                edit.AddAttribute(154, "TextColor", (object)TextColor.Dark);
                                                edit.AddAttribute(155, "Style", "padding-left:0px; height:50px;");
                                                edit.AddAttribute(156, "Text", _profilesRenameFileNewName);
                                                edit.AddAttribute(157, "TextChanged", EventCallback.Factory.Create<string>(this, (string newName) => { _profilesRenameFileNewName = newName; }));
                                                edit.AddAttribute(158, "TextExpression", (Expression<Func<string>>)(() => _profilesRenameFileNewName!));
                                                edit.AddComponentReferenceCapture(159, reference => { _fileRenameTextEdit = (TextEdit)reference; });
                                                edit.CloseComponent();
                                            }));
                                            row.CloseComponent();
                                        }));
                                        list.CloseComponent();
                                    }
                                    else
                                    {
                                        list.OpenComponent<ListGroupItem>(160);
                                        list.AddAttribute(161, "Name", file);
                                        // Double-clicking a file runs the same path as the main
                                        // button, after the preceding click has selected the file.
                                        list.AddAttribute(162, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SendProfilesCommand(); }));
                                        list.AddAttribute(163, "Color", (object)Color.Light);
                                        list.AddAttribute(164, "TextColor", (object)TextColor.Dark);
                                        list.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ProfilesSelectedFile = file; }));
                                        list.AddAttribute(166, "ChildContent", (RenderFragment)(item =>
                                        {
                                            item.OpenComponent<Icon>(167);
                                            item.AddAttribute(168, "Name", (object)(IconName)107);
                                            item.AddAttribute(169, "IconSize", (object)IconSize.Large);
                                            item.CloseComponent();
                                            item.AddMarkupContent(170, "\r\n                            ");
                                            // Shows the name without its last extension, so
                                            // budget.v2.sqlite3 displays as budget.v2. The
                                            // EndsWith check above guarantees a dot, so
                                            // LastIndexOf cannot return -1 here.
                                            item.AddContent(171, file.Substring(0, file.LastIndexOf('.')));
                                        }));
                                        list.CloseComponent();
                                    }
                                }
                            }
                        }));
                        body.CloseComponent();
                        body.AddMarkupContent(172, "\r\n            ");
                        body.OpenComponent<Div>(173);
                        body.AddAttribute(174, "Style", "margin-top:5px; display:inline-block;");
                        body.AddAttribute(175, "ChildContent", (RenderFragment)(label => label.AddContent(176, "Name")));
                        body.CloseComponent();
                        body.AddMarkupContent(177, "\r\n            ");
                        body.OpenComponent<Div>(178);
                        body.AddAttribute(179, "Style", "display:inline-block; width:200px;");
                        body.AddAttribute(180, "ChildContent", (RenderFragment)(edit =>
                        {
                            edit.OpenComponent<TextEdit>(181);
                            edit.AddAttribute(182, "MaskType", (object)MaskType.RegEx);
                            edit.AddAttribute(183, "EditMask", "^[\\w\\-. ]{0,26}$");
                            // The name box accepts typing only for NewProfile and SaveAs; see
                            // IsProfilesTextEditDisabled.
                            edit.AddAttribute(184, "Disabled", (object)IsProfilesTextEditDisabled);
                            edit.AddAttribute(185, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { NewFileKeyPress(e); }));
                            edit.AddAttribute(186, "Text", ProfileName);
                            // Each edit goes through the ProfileName setter. The setter writes
                            // Label15ProfilesFile in the view model and schedules a re-render
                            // through OnChange.
                            edit.AddAttribute(187, "TextChanged", EventCallback.Factory.Create<string>(this, (string name) => { ProfileName = name; }));
                            edit.AddAttribute(188, "TextExpression", (Expression<Func<string>>)(() => ProfileName!));
                            edit.AddComponentReferenceCapture(189, reference => { _newFileTextEdit = (TextEdit)reference; });
                            edit.CloseComponent();
                        }));
                        body.CloseComponent();
                    }));
                    sections.CloseComponent();
                    sections.AddMarkupContent(190, "\r\n        ");
                    sections.OpenComponent<ModalFooter>(191);
                    sections.AddAttribute(192, "ChildContent", (RenderFragment)(footer =>
                    {
                        footer.OpenComponent<Button>(193);
                        footer.AddAttribute(194, "Color", (object)Color.Primary);
                        footer.AddAttribute(195, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SendProfilesCommand(); }));
                        // ProfilesButtonDisabled reads the cached _profileName. The ProfileName
                        // getter refreshed that cache earlier in this same render, when the name
                        // box's Text was built. Moving the footer before the body would make the
                        // button use the previous value.
                        footer.AddAttribute(196, "Disabled", (object)ProfilesButtonDisabled);
                        footer.AddAttribute(197, "ChildContent", (RenderFragment)(text => text.AddContent(198, ProfilesButtonText)));
                        // Captured so that Enter in the name box or in a rename box can move focus
                        // to this button.
                        footer.AddComponentReferenceCapture(199, reference => { _mainButton = (Button)reference; });
                        footer.CloseComponent();
                        footer.AddMarkupContent(200, "\r\n            ");
                        footer.OpenComponent<Button>(201);
                        footer.AddAttribute(202, "Color", (object)Color.Primary);
                        // Cancel only hides the browser. No command is sent, and the name text and
                        // any rename state are left as they are.
                        footer.AddAttribute(203, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { VM!.IsProfilesVisible = false; }));
                        footer.AddAttribute(204, "ChildContent", (RenderFragment)(text => text.AddContent(205, "Cancel")));
                        footer.CloseComponent();
                    }));
                    sections.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(206, "\r\n\r\n");

            // Yes/No prompt for delete and overwrite confirmations. Its content comes from
            // _promptTitle and _promptMessage, which are set just before _isPromptVisible becomes
            // true.
            builder.OpenComponent<Modal>(207);
            builder.AddAttribute(208, "Visible", (object)_isPromptVisible);
            builder.AddAttribute(209, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { _isPromptVisible = visible; }));
            builder.AddAttribute(210, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ModalContent>(211);
                content.AddAttribute(212, "Centered", (object)true);
                content.AddAttribute(213, "ChildContent", (RenderFragment)(sections =>
                {
                    sections.OpenComponent<ModalHeader>(214);
                    sections.AddAttribute(215, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<ModalTitle>(216);
                        header.AddAttribute(217, "TextColor", (object)TextColor.Primary);
                        header.AddAttribute(218, "ChildContent", (RenderFragment)(title => title.AddContent(219, _promptTitle)));
                        header.CloseComponent();
                        header.AddMarkupContent(220, "\r\n            ");
                        header.OpenComponent<CloseButton>(221);
                        header.CloseComponent();
                    }));
                    sections.CloseComponent();
                    sections.AddMarkupContent(222, "\r\n        ");
                    sections.OpenComponent<ModalBody>(223);
                    // The body is a MarkupString, so its tags render as HTML rather than as
                    // visible text.
                    sections.AddAttribute(224, "ChildContent", (RenderFragment)(body => body.AddContent(225, _promptMessage)));
                    sections.CloseComponent();
                    sections.AddMarkupContent(226, "\r\n        ");
                    sections.OpenComponent<ModalFooter>(227);
                    sections.AddAttribute(228, "ChildContent", (RenderFragment)(footer =>
                    {
                        footer.OpenComponent<Button>(229);
                        footer.AddAttribute(230, "Color", (object)Color.Primary);
                        // Yes sends the stored _promptCommand. No and the CloseButton only hide
                        // the prompt, so the pending command is not sent.
                        footer.AddAttribute(231, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnPromptConfirmed));
                        footer.AddAttribute(232, "ChildContent", (RenderFragment)(text => text.AddContent(233, "Yes")));
                        footer.CloseComponent();
                        footer.AddMarkupContent(234, "\r\n            ");
                        footer.OpenComponent<Button>(235);
                        footer.AddAttribute(236, "Color", (object)Color.Primary);
                        footer.AddAttribute(237, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isPromptVisible = false; }));
                        footer.AddAttribute(238, "ChildContent", (RenderFragment)(text => text.AddContent(239, "No")));
                        footer.CloseComponent();
                    }));
                    sections.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(240, "\r\n\r\n");

            // OK-only notification for rename conflicts and blank names. It reads the same
            // _promptTitle and _promptMessage as the prompt, so filling one replaces the text the
            // other would show.
            builder.OpenComponent<Modal>(241);
            builder.AddAttribute(242, "Visible", (object)_isNotificationVisible);
            builder.AddAttribute(243, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool visible) => { _isNotificationVisible = visible; }));
            builder.AddAttribute(244, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ModalContent>(245);
                content.AddAttribute(246, "Centered", (object)true);
                content.AddAttribute(247, "ChildContent", (RenderFragment)(sections =>
                {
                    sections.OpenComponent<ModalHeader>(248);
                    sections.AddAttribute(249, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenComponent<ModalTitle>(250);
                        header.AddAttribute(251, "TextColor", (object)TextColor.Primary);
                        header.AddAttribute(252, "ChildContent", (RenderFragment)(title => title.AddContent(253, _promptTitle)));
                        header.CloseComponent();
                        header.AddMarkupContent(254, "\r\n            ");
                        header.OpenComponent<CloseButton>(255);
                        header.CloseComponent();
                    }));
                    sections.CloseComponent();
                    sections.AddMarkupContent(256, "\r\n        ");
                    sections.OpenComponent<ModalBody>(257);
                    sections.AddAttribute(258, "ChildContent", (RenderFragment)(body => body.AddContent(259, _promptMessage)));
                    sections.CloseComponent();
                    sections.AddMarkupContent(260, "\r\n        ");
                    sections.OpenComponent<ModalFooter>(261);
                    sections.AddAttribute(262, "ChildContent", (RenderFragment)(footer =>
                    {
                        footer.OpenComponent<Button>(263);
                        footer.AddAttribute(264, "Color", (object)Color.Primary);
                        footer.AddAttribute(265, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _isNotificationVisible = false; }));
                        footer.AddAttribute(266, "ChildContent", (RenderFragment)(text => text.AddContent(267, "OK")));
                        footer.CloseComponent();
                    }));
                    sections.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the delete-file prompt from the selected file without its last extension. For
        /// example, notes.sqlite3 gives the constant followed by Profile: notes. With no cached
        /// file, or a name without a dot, it returns an empty string.
        /// </summary>
        string GenerateMessageDeleteFile()
        {
            string result = string.Empty;

            if (_profileSelectedFile != null)
            {
                // remove extension
                int index = _profileSelectedFile.LastIndexOf('.');

                // A name without a dot returns early, since Substring with a negative length would
                // throw ArgumentOutOfRangeException.
                if (index < 0)
                {
                    return string.Empty;
                }

                // The name is HtmlEncoded because the result is rendered as markup. A name
                // containing < or & therefore shows literally instead of being parsed.
                result = PromptDeleteFile + "Profile: " + WebUtility.HtmlEncode(_profileSelectedFile.Substring(0, index));
            }

            return result;
        }

        /// <summary>
        /// Builds the delete-folder prompt from the cached selected directory. The name is
        /// HtmlEncoded because the message is rendered as markup.
        /// </summary>
        string GenerateMessageDeleteFolder()
        {
            return PromptDeleteFolder + "Folder: " + WebUtility.HtmlEncode(_profileSelectedDirectory);
        }

        /// <summary>
        /// Overwrite prompt built from the cached _profileName. For the name work it reads work
        /// already exists., a line break, then the replace question.
        /// </summary>
        string GenerateMessageReplace()
        {
            return WebUtility.HtmlEncode(_profileName) + " already exists." + "<br />" + PromptOverwriteFile;
        }

        /// <summary>
        /// Duplicate-name notice for a folder rename, naming the proposed new name. Returns an
        /// empty string when that name is null.
        /// </summary>
        string GenerateMessageRenameFolder()
        {
            string result = string.Empty;

            if (_profilesRenameDirectoryNewName != null)
            {
                result = NotificationRenameFolder + "Folder: " + WebUtility.HtmlEncode(_profilesRenameDirectoryNewName);
            }

            return result;
        }

        /// <summary>
        /// Duplicate-name notice for a file rename, naming the typed name without its extension.
        /// Returns an empty string when that name is null.
        /// </summary>
        string GenerateMessageRenameFile()
        {
            string result = string.Empty;

            if (_profilesRenameFileNewName != null)
            {
                result = NotificationRenameFile + "Profile: " + WebUtility.HtmlEncode(_profilesRenameFileNewName);
            }

            return result;
        }

        /// <summary>
        /// Runs on Yes. It sends the command stored when the prompt opened, then hides the prompt.
        /// The browser also closes only for command value 0 or SaveAs; after a Delete it stays
        /// open.
        /// </summary>
        void OnPromptConfirmed()
        {
            if (VM == null)
            {
                return;
            }

            VM.SetSelection("Selection7ProfilesCommands", (int)_promptCommand);
            _isPromptVisible = false;

            if (_promptCommand == 0 || _promptCommand == ViewModelService.ProfileCommands.SaveAs)
            {
                VM.IsProfilesVisible = false;
            }
        }

        /// <summary>
        /// Chooses the deletion target from the cached selection, with a non-empty directory
        /// winning over a file. Example: with directory Old and file a.sqlite3 both cached, the
        /// folder prompt opens. Nothing is deleted here; the Delete command is stored and sent only
        /// if the user confirms.
        /// </summary>
        void OnDelete()
        {
            if (VM == null)
            {
                return;
            }

            if (_profileSelectedDirectory != string.Empty)
            {
                _promptTitle = "Delete Folder";
                _promptMessage = (MarkupString)GenerateMessageDeleteFolder();
            }
            else if (_profileSelectedFile != string.Empty)
            {
                _promptTitle = "Delete File";
                _promptMessage = (MarkupString)GenerateMessageDeleteFile();
            }
            else
            {
                // With neither a folder nor a file selected, no prompt opens and _promptCommand
                // keeps its previous value.
                return;
            }

            _promptCommand = ViewModelService.ProfileCommands.Delete;
            _isPromptVisible = true;
        }

        /// <summary>
        /// Handles writing a new or save-as profile. If the file list holds the name plus .sqlite3
        /// (work matches work.sqlite3), it opens the overwrite prompt with the given title and
        /// command, and OnPromptConfirmed sends the command on Yes. Otherwise it sends the command
        /// at once and closes the browser. The check is exact string equality against the list.
        /// </summary>
        void OnCreateSaveAs(string title, ViewModelService.ProfileCommands command)
        {
            if (VM == null)
            {
                return;
            }

            if (_profileName != null && VM.GetSelectionItems("Selection5ProfilesFile").Contains(_profileName + ".sqlite3"))
            {
                _promptTitle = title;
                _promptMessage = (MarkupString)GenerateMessageReplace();
                _promptCommand = command;
                _isPromptVisible = true;
            }
            else
            {
                VM.SetSelection("Selection7ProfilesCommands", (int)command);
                VM.IsProfilesVisible = false;
            }
        }

        /// <summary>
        /// Shows the duplicate-name notice. Folder or file wording depends on whether a directory
        /// is selected, which matches the choice ProfilesStartRename made when the rename began.
        /// </summary>
        void OnRenameDuplicate()
        {
            if (_profileSelectedDirectory != string.Empty)
            {
                _promptTitle = "Rename Folder";
                _promptMessage = (MarkupString)GenerateMessageRenameFolder();
            }
            else
            {
                _promptTitle = "Rename File";
                _promptMessage = (MarkupString)GenerateMessageRenameFile();
            }

            _isNotificationVisible = true;
        }

        /// <summary>
        /// Makes the same folder-or-file choice as OnRenameDuplicate, with fixed text for an empty
        /// new name.
        /// </summary>
        void OnRenameBlank()
        {
            if (_profileSelectedDirectory != string.Empty)
            {
                _promptTitle = "Rename Folder";
                _promptMessage = (MarkupString)"Empty folder name is invalid.";
            }
            else
            {
                _promptTitle = "Rename File";
                _promptMessage = (MarkupString)"Blank file name is invalid.";
            }

            _isNotificationVisible = true;
        }

        /// <summary>
        /// Two-way bridge to the view model's Label15ProfilesFile text. Every read refreshes the
        /// _profileName cache. Every write stores the value in the cache and in the view model,
        /// then schedules a re-render through OnChange. When VM is null, only the cache is used.
        /// </summary>
        string? ProfileName
        {
            get
            {
                if (VM != null)
                {
                    _profileName = VM.GetText("Label15ProfilesFile");
                }

                return _profileName;
            }

            set
            {
                if (VM != null)
                {
                    VM.SetText("Label15ProfilesFile", value);
                }

                _profileName = value;
                OnChange();
            }
        }

        /// <summary>
        /// Header title chosen by profile type. Types other than NewProfile, Open and SaveAs, and a
        /// missing VM, give an empty string.
        /// </summary>
        string ProfilesTitle
        {
            get
            {
                if (VM != null)
                {
                    switch (VM.ProfilesType)
                    {
                        case ViewModelService.ProfileCommands.NewProfile:
                            return "Create New Profile";
                        case ViewModelService.ProfileCommands.Open:
                            return "Open Profile";
                        case ViewModelService.ProfileCommands.SaveAs:
                            return "Save As Profile";
                        default:
                            return string.Empty;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Main button caption, following the same three types as ProfilesTitle and giving an empty
        /// string otherwise.
        /// </summary>
        string ProfilesButtonText
        {
            get
            {
                if (VM != null)
                {
                    switch (VM.ProfilesType)
                    {
                        case ViewModelService.ProfileCommands.NewProfile:
                            return "Create";
                        case ViewModelService.ProfileCommands.Open:
                            return "Open";
                        case ViewModelService.ProfileCommands.SaveAs:
                            return "Save";
                        default:
                            return string.Empty;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Disables the main button only for NewProfile or SaveAs when the cached name is empty;
        /// Open and other types leave it enabled. Only an exactly empty string counts as empty, so
        /// a null cache leaves the button enabled.
        /// </summary>
        bool ProfilesButtonDisabled
        {
            get
            {
                if (VM != null)
                {
                    switch (VM.ProfilesType)
                    {
                        case ViewModelService.ProfileCommands.NewProfile:
                        case ViewModelService.ProfileCommands.SaveAs:
                            if (_profileName == string.Empty)
                            {
                                return true;
                            }
                            break;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Reads both selections from the view model and stores them in the cache fields. It
        /// returns the directory if one is selected, otherwise the file, otherwise an empty string.
        /// Example: an empty directory and file a.sqlite3 give a.sqlite3, which matches that row's
        /// Name.
        /// </summary>
        string? ProfilesSelectedItem
        {
            get
            {
                if (VM != null)
                {
                    _profileSelectedDirectory = VM.GetSelected("Selection4ProfilesDirectory");
                    _profileSelectedFile = VM.GetSelected("Selection5ProfilesFile");

                    if (_profileSelectedDirectory != string.Empty)
                    {
                        return _profileSelectedDirectory;
                    }

                    if (_profileSelectedFile != string.Empty)
                    {
                        return _profileSelectedFile;
                    }
                }

                return string.Empty;
            }

            // Values from the list's SelectedItemChanged callback are discarded. Selection is
            // stored through ProfilesSelectedDirectory and ProfilesSelectedFile instead.
            set
            {
            }
        }

        /// <summary>
        /// Write-only. It pushes a clicked directory to the view model under
        /// Selection4ProfilesDirectory and caches it. When the value equals the cache it does
        /// nothing, so repeated clicks make no extra calls.
        /// </summary>
        string? ProfilesSelectedDirectory
        {
            set
            {
                if (value != _profileSelectedDirectory)
                {
                    if (VM != null)
                    {
                        VM.SetSelection("Selection4ProfilesDirectory", value);
                    }

                    _profileSelectedDirectory = value;
                }
            }
        }

        /// <summary>
        /// Same as ProfilesSelectedDirectory, but for files under Selection5ProfilesFile. The value
        /// is the full name with its extension.
        /// </summary>
        string? ProfilesSelectedFile
        {
            set
            {
                if (value != _profileSelectedFile)
                {
                    if (VM != null)
                    {
                        VM.SetSelection("Selection5ProfilesFile", value);
                    }

                    _profileSelectedFile = value;
                }
            }
        }

        /// <summary>
        /// Main action for the current type. Open sends the type as a command and closes the
        /// browser. NewProfile and SaveAs go through OnCreateSaveAs with a prompt title, but only
        /// when the cached name is not empty. Any other type, or a null VM, does nothing.
        /// </summary>
        void SendProfilesCommand()
        {
            bool isOpenCommand = false;
            bool isWriteCommand = false;
            string textCommand = String.Empty;

            if (VM != null)
            {
                switch (VM.ProfilesType)
                {
                    case ViewModelService.ProfileCommands.NewProfile:
                        textCommand = "Create New";
                        isWriteCommand = _profileName != string.Empty;
                        break;
                    case ViewModelService.ProfileCommands.SaveAs:
                        textCommand = "Save As";
                        isWriteCommand = _profileName != string.Empty;
                        break;
                    case ViewModelService.ProfileCommands.Open:
                        isOpenCommand = true;
                        break;
                }
            }

            if (isOpenCommand)
            {
                if (VM != null)
                {
                    VM.SetSelection("Selection7ProfilesCommands", (int)VM.ProfilesType);
                    VM.IsProfilesVisible = false;
                }
            }
            else if (isWriteCommand)
            {
                // The title passed here becomes the prompt title if a file with this name already
                // exists.
                OnCreateSaveAs(textCommand, VM != null ? VM.ProfilesType : 0);
            }
        }

        /// <summary>
        /// The name box is editable only for NewProfile and SaveAs. OpenRecent, Open, any other
        /// type and a null VM keep it disabled. DirectoryKeyPress and FileKeyPress use the same
        /// result to decide where Enter sends focus.
        /// </summary>
        bool IsProfilesTextEditDisabled
        {
            get
            {
                if (VM != null)
                {
                    switch (VM.ProfilesType)
                    {
                        case ViewModelService.ProfileCommands.NewProfile:
                        case ViewModelService.ProfileCommands.SaveAs:
                            return false;
                        case ViewModelService.ProfileCommands.OpenRecent:
                        case ViewModelService.ProfileCommands.Open:
                        default:
                            return true;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Enter in the name box moves focus to the main button instead of sending the command. The
        /// command is sent only when that button is then activated.
        /// </summary>
        void NewFileKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                if (_mainButton != null)
                {
                    _mainButton.ElementRef.FocusAsync();
                }
            }
        }

        /// <summary>
        /// Starts an inline rename of the cached selection, directory first. It marks the row for
        /// editing and preloads the box with the current name; a file loses its last extension, so
        /// a.b.sqlite3 starts as a.b. It also clears the other kind's rename marker and arms the
        /// rename timer for 100 ms, so OnRename can focus the box after the re-render creates it.
        /// </summary>
        void ProfilesStartRename()
        {
            if (_profileSelectedDirectory != null && _profileSelectedDirectory != string.Empty)
            {
                _profilesDirectoryForRename = _profileSelectedDirectory;
                _profilesFileForRename = string.Empty;
                _profilesRenameDirectoryNewName = _profileSelectedDirectory;

                _directoryRenameTextEditFocus = true;
                if (_renameTimer != null)
                {
                    _renameTimer.Change(100, Timeout.Infinite);
                }
            }
            else if (_profileSelectedFile != null && _profileSelectedFile != string.Empty)
            {
                // remove extension
                int index = _profileSelectedFile.LastIndexOf('.');

                if (index < 0)
                {
                    return;
                }

                _profilesFileForRename = _profileSelectedFile;
                _profilesDirectoryForRename = string.Empty;
                _profilesRenameFileNewName = _profileSelectedFile.Substring(0, index);

                _fileRenameTextEditFocus = true;
                if (_renameTimer != null)
                {
                    _renameTimer.Change(100, Timeout.Infinite);
                }
            }
        }

        Task OnLengthFocus()
        {
            _lengthBackground = Background.Dark;
            _lengthBorder = Border.Is1.Light.OnAll.Rounded;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Commits or abandons a folder rename when its box loses focus. A new name not in the
        /// directory list is stored under Label16ProfilesDirectoryRename and the Rename command is
        /// sent. A listed name other than the selected folder shows the duplicate notice; the
        /// unchanged name does nothing; empty or null shows the blank-name notice. Example:
        /// renaming Old to an existing Docs gives the duplicate notice.
        /// </summary>
        void OnDirectoryFocusOut()
        {
            if (_profilesRenameDirectoryNewName != null && _profilesRenameDirectoryNewName != string.Empty)
            {
                if (VM != null)
                {
                    if (!VM.GetSelectionItems("Selection4ProfilesDirectory").Contains(_profilesRenameDirectoryNewName))
                    {
                        VM.SetText("Label16ProfilesDirectoryRename", _profilesRenameDirectoryNewName);
                        VM.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.Rename);
                    }
                    else if (_profileSelectedDirectory != _profilesRenameDirectoryNewName)
                    {
                        OnRenameDuplicate();
                    }
                }
            }
            else
            {
                OnRenameBlank();
            }

            // Always leaves edit mode by clearing the row marker, whatever the outcome above.
            _profilesDirectoryForRename = string.Empty;
        }

        /// <summary>
        /// File version of OnDirectoryFocusOut. Names are compared with .sqlite3 appended, so
        /// typing a for the selected a.sqlite3 counts as unchanged and does nothing. Blank input
        /// shows the blank-name notice, and a name matching another file shows the duplicate
        /// notice.
        /// </summary>
        void OnFileFocusOut()
        {
            if (_profilesRenameFileNewName != null && _profilesRenameFileNewName != string.Empty)
            {
                if (VM != null)
                {
                    if (!VM.GetSelectionItems("Selection5ProfilesFile").Contains(_profilesRenameFileNewName + ".sqlite3"))
                    {
                        // The new name is written through ProfileName, which stores it under
                        // Label15ProfilesFile. This happens before the Rename command value is
                        // passed.
                        ProfileName = _profilesRenameFileNewName;
                        VM.SetSelection("Selection7ProfilesCommands", (int)ViewModelService.ProfileCommands.Rename);
                    }
                    else if (_profileSelectedFile != _profilesRenameFileNewName + ".sqlite3")
                    {
                        OnRenameDuplicate();
                    }
                }
            }
            else
            {
                OnRenameBlank();
            }

            _profilesFileForRename = string.Empty;
        }

        /// <summary>
        /// Enter in the folder rename box moves focus away, which fires the box's focusout and so
        /// commits the rename. Focus goes to the name box when it is editable, otherwise to the
        /// main button.
        /// </summary>
        void DirectoryKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                if (IsProfilesTextEditDisabled)
                {
                    if (_mainButton != null)
                    {
                        _mainButton.ElementRef.FocusAsync();
                    }
                }
                else
                {
                    if (_newFileTextEdit != null)
                    {
                        _newFileTextEdit.ElementRef.FocusAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Same focus rule as DirectoryKeyPress, applied to the file rename box.
        /// </summary>
        void FileKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                if (IsProfilesTextEditDisabled)
                {
                    if (_mainButton != null)
                    {
                        _mainButton.ElementRef.FocusAsync();
                    }
                }
                else
                {
                    if (_newFileTextEdit != null)
                    {
                        _newFileTextEdit.ElementRef.FocusAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Both timers are created with infinite due time and period, so they stay idle until
        /// Change arms them. OnChange is subscribed to both view model events, so any update from
        /// the service schedules a re-render; Dispose removes these handlers.
        /// </summary>
        protected override void OnInitialized()
        {
            _timer = new System.Threading.Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
            _renameTimer = new System.Threading.Timer(OnRename, null, Timeout.Infinite, Timeout.Infinite);
            if (VM != null)
            {
                VM.ModalUpdate += OnChange;
                VM.ViewUpdates += OnChange;
            }
            // Focus requests start cleared, so a rename timer tick has nothing to do until
            // ProfilesStartRename sets a flag.
            _fileRenameTextEditFocus = false;
            _directoryRenameTextEditFocus = false;
        }

        /// <summary>
        /// Disposes the timers and unsubscribes OnChange from the same two events. Otherwise the
        /// service's events would still reference the component, and a pending timer could fire
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }

            if (_renameTimer != null)
            {
                _renameTimer.Dispose();
            }

            if (VM != null)
            {
                VM.ModalUpdate -= OnChange;
                VM.ViewUpdates -= OnChange;
            }
        }

        /// <summary>
        /// Timer callbacks run off the renderer's thread, so StateHasChanged is marshalled through
        /// InvokeAsync rather than called directly.
        /// </summary>
        private void OnTimer(object? state)
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Fires once, 100 ms after ProfilesStartRename. Each flag is cleared before focusing, and
        /// a box whose reference has not been captured yet is skipped.
        /// </summary>
        private void OnRename(object? state)
        {
            if (_directoryRenameTextEditFocus)
            {
                _directoryRenameTextEditFocus = false;

                if (_directoryRenameTextEdit != null)
                {
                    _directoryRenameTextEdit.ElementRef.FocusAsync();
                }
            }

            if (_fileRenameTextEditFocus)
            {
                _fileRenameTextEditFocus = false;

                if (_fileRenameTextEdit != null)
                {
                    _fileRenameTextEdit.ElementRef.FocusAsync();
                }
            }
        }

        /// <summary>
        /// Requests a re-render by arming the timer to fire once, immediately. View model events
        /// and the ProfileName setter both use this path. Because Change resets a single timer,
        /// closely spaced calls never create separate timers.
        /// </summary>
        private void OnChange()
        {
            if (_timer != null)
            {
                _timer.Change(0, Timeout.Infinite);
            }
        }
    }
}
