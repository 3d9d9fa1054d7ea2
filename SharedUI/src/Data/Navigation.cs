/*
 * Turns the current page address into the header state: a title, a back link, its caption and
 * whether the link button is enabled. SetCurrentPage takes the last path segment, chooses the link
 * target by page group, and raises NavigationUpdate only when the segment differs from the last
 * one handled. GetPageTitle maps segment names to display titles.
 */
namespace SharedUI.Data
{
    public class Navigation
    {
        #region Fields

        /// <summary>
        /// Raised after SetCurrentPage changes the header state, so a subscriber can redraw.
        /// </summary>
        public Action? NavigationUpdate;

        /// <summary>
        /// Last path segment handled; it starts empty, so the first call for the root page returns
        /// early and keeps the constructor's empty Link.
        /// </summary>
        private string _previousPage;

        private const string ApplicationTitle = "Contoso Motion";

        public const string PageTitleDashboard = "Dashboard";

        public const string PageTitleMotion = "Motion Tuning";

        public const string PageTitleRig = "Rig Dimensions";

        public const string PageTitleLog = "Log";

        public const string PageTitleSettings = "Settings";

        #endregion Fields

        #region Properties

        public bool IsButtonEnabled { get; private set; }

        public string Title { get; private set; }

        public string Link { get; private set; }

        public string LinkTitle { get; private set; }

        #endregion Properties

        #region Constructors

        public Navigation()
        {
            IsButtonEnabled = false;

            Title = PageTitleDashboard;

            Link = String.Empty;

            LinkTitle = ApplicationTitle;

            _previousPage = string.Empty;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Expects a URI whose page name follows the last '/'. With no '/', LastIndexOf gives -1
        /// and the whole string is used.
        /// </summary>
        public void SetCurrentPage(string uri)
        {
            // Takes everything after the last '/'. For example, "app/RigDimensions" gives
            // "RigDimensions", and "app/" gives "".
            var previousPage = uri.Substring(uri.LastIndexOf("/") + 1, uri.Length - (uri.LastIndexOf("/") + 1));

            if(previousPage == _previousPage)
            {
                return;
            }

            // The root and Disconnected pages disable the button. Settings sub-pages link back to
            // Settings, and every other page links to the dashboard.
            switch (previousPage)
            {
                case "":
                    IsButtonEnabled = false;
                    Title = PageTitleDashboard;
                    Link = "/";
                    LinkTitle = ApplicationTitle;
                    break;

                case "Disconnected":
                    IsButtonEnabled = false;
                    Title = previousPage;
                    Link = "/";
                    LinkTitle = ApplicationTitle;
                    break;

                case "Automation":
                case "Game":
                case "RadioControlled":
                case "WebUI":
                case "VR":
                    IsButtonEnabled = true;
                    // "Automation" has no own title and passes through GetPageTitle unchanged.
                    Title = GetPageTitle(previousPage);
                    Link = "/Settings";
                    LinkTitle = PageTitleSettings;
                    break;

                default:
                    IsButtonEnabled = true;
                    // For example, "Motion" gets the title "Motion Tuning", link "/" and caption
                    // "Dashboard".
                    Title = GetPageTitle(previousPage);
                    Link = "/";
                    LinkTitle = PageTitleDashboard;
                    break;
            }

            // Stored only after a change, so a repeated call with the same page neither changes
            // state nor raises NavigationUpdate.
            _previousPage = previousPage;
            NavigationUpdate?.Invoke();
        }

        private static string GetPageTitle(string page)
        {
            switch (page)
            {
                case "":
                    return string.Empty;

                case "RigDimensions":
                    return PageTitleRig;

                case "Motion":
                    return PageTitleMotion;

                case "Game":
                    return "Game Settings";

                case "RadioControlled":
                    return "Radio Controlled";

                case "WebUI":
                    return "Remote Web UI";

                case "VR":
                    return "VR Motion Compensation";

                // Unknown segments, such as "Log" or "Settings", are shown as they are.
                default:
                    return page;
            }
        }

        #endregion Methods
    }
}
