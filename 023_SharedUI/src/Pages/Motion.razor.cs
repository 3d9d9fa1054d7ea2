using API.ViewModelClient;
using API.ViewModelCommon;
using API.ViewModelCommon.Ble;
using API.ViewModelCommon.Canbus;
using API.ViewModelCommon.Checks;
using API.ViewModelCommon.Swrd;
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Concurrent;

namespace SharedUI.Pages
{
    [Route("/Motion")]
    public partial class Motion : ComponentBase, IDisposable
    {
        /// <summary>
        /// Periodic timer held by the page; since the class implements IDisposable, disposing the
        /// page is the point where this timer should stop.
        /// </summary>
        private System.Threading.Timer _timer;

        #region UI VARIABLES -------------------------------------------
        /// <summary>
        /// Starts false so the road-vibration dialog stays closed until shown.
        /// </summary>
        private bool _modalVisibleRoadVibrations = false;

        /// <summary>
        /// Label and value colours for the event slider are kept separately so each can change on
        /// its own.
        /// </summary>
        private TextColor _sliderEvLabelColor;
        private TextColor _sliderEvValueColor;

        // distance
        private TextColor _sliderEvDistLabelColor;
        private TextColor _sliderEvDistValueColor;
        #endregion      
    }
}
