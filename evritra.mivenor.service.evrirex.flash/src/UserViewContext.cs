using System;

namespace evritra.mivenor.service.evrirex.flash.UserViewContext
{
    public enum ViewType { MAIN, MANUAL_SELECT }

    /// <summary>Which view the flash plug-in shows; the host shows the view on Switched.</summary>
    public static class Context
    {
        public static ViewType Current { get; private set; }

        public static event Action<ViewType> Switched;

        public static void Switch(ViewType viewType)
        {
            Current = viewType;
            Switched?.Invoke(viewType);
        }
    }
}
