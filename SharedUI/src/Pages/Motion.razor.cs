/*
 * Declares part of the Blazor page routed at /Motion, holding four Blazorise text colours in label
 * and value pairs; being private, they are read only within this class's parts.
 */
using API.ViewModelClient;
using API.ViewModelCommon;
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
        #region UI VARIABLES -------------------------------------------
        /// <summary>
        /// The first colour pair; the Dist pair below follows the same label-then-value layout.
        /// </summary>
        private TextColor _sliderEvLabelColor;
        private TextColor _sliderEvValueColor;

        // distance
        private TextColor _sliderEvDistLabelColor;
        private TextColor _sliderEvDistValueColor;
        #endregion      
    }
}
