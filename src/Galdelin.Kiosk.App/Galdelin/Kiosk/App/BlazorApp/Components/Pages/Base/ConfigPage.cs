/*
 * A base for configuration pages with a 60-second timeout, the "Common" page area and history push
 * turned on. On init it turns off the text header, signalling a change only when the header was
 * on, then applies the derived page's overrides and pushes all parameter changes.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.Common.UI;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.Base
{
    public abstract class ConfigPage : BaseComponent, IPage
    {
        public virtual int Timeout => 60;

        public virtual string PageArea { get => "Common"; }

        public virtual bool PushPageToHistory { get; set; } = true;

        protected virtual void OverrideComponentParams()
        {
        }

        protected override void OnInitialized()
        {
            SetComponentParams();
            base.OnInitialized();
        }

        private void SetComponentParams()
        {
            if (ComponentParams.UseTextHeader)
            {
                ComponentParams.UseTextHeader = false;
                ComponentParams.OnNeedChanges();
            }

            // Overrides run after the header reset and before PushChanges, so the values they set
            // are the ones that get pushed.
            OverrideComponentParams();

            ComponentParams.PushChanges();
        }
    }
}
