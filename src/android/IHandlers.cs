using System;

namespace galbevan.mobile3.android
{
    /// <summary>
    /// The handlers that Ctrl and RegisterEvents hook up: control events go to ControlsHandler and
    /// ControlsHandlerLongClick, view-model property and collection changes to ViewEventHandler.
    /// </summary>
    public interface IHandlers
    {
        void ControlsHandler(object sender, EventArgs args);
        void ControlsHandlerLongClick(object sender, EventArgs args);
        void ViewEventHandler(object sender, EventArgs args);
    }
}
