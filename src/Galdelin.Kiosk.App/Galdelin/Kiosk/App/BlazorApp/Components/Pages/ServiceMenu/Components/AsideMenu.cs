/*
 * Renders the service menu side bar as one button per tab, passing each button the current tab,
 * the clicked-tab callback and, except for exit, the operator's role id. At initialization it
 * subscribes to the to-do manager's change notifications and to the service menu context's role
 * id. Each role id value that arrives is stored in UserRoleId. Selecting a different tab updates
 * CurrentTab and raises CurrentTabChanged, so a parent can bind to the current tab in both
 * directions. Only the task journal button gets an item count, read from the to-do manager on each
 * render.
 */
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems;
using Galdelin.Kiosk.App.BlazorApp.Components.Base;
using Galdelin.Kiosk.Common.Interfaces.ServiceMenu;
using Interfaces.KioskToDo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.ComponentModel;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Helpers;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components
{
    /// <summary>
    /// Боковое меню.
    /// </summary>
    public class AsideMenu : BaseComponent
    {

        /// <summary>
        /// Обработчик списка задач.
        /// </summary>
        [Inject]
        public IToDoManager ToDoManager { get; set; }

        /// <summary>
        /// Контекст сервисного меню.
        /// </summary>
        [Inject]
        public IServiceMenuContext ServiceMenuContext { get; set; }


        #region Attributes

        /// <summary>
        /// Текущая вкладка.
        /// </summary>
        [Parameter]
        public ServiceMenuTab CurrentTab { get; set; } = ServiceMenuTab.Main;


        /// <summary>
        /// Событие смены текущей вкладки.
        /// </summary>
        [Parameter]
        public EventCallback<ServiceMenuTab> CurrentTabChanged { get; set; }


        /// <summary>
        /// Идентификатор текущей роли.
        /// </summary>
        protected int? UserRoleId { get; set; }

        #endregion

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // The explicit cast throws InvalidCastException during initialization if the injected
            // manager does not implement INotifyPropertyChanged.
            SubscribeState(ToDoManager);

            // The stored role id is used only at render time, when AddTabButton passes it to the
            // role-limited buttons.
            this.SubscribeTo(ServiceMenuContext.UserRoleId, v => UserRoleId = v);
        }


        /// <summary>
        /// Обработка выбора вкладки.
        /// </summary>
        private async Task OnTabSelected(ServiceMenuTab args)
        {
            // Selecting the tab that is already current does nothing: no assignment and no
            // callback.
            if (CurrentTab != args)
            {
                // CurrentTab is assigned before the callback, so it is already updated when no
                // parent listens.
                CurrentTab = args;
                // Without a delegate the change stays inside this component.
                if (CurrentTabChanged.HasDelegate)
                    await CurrentTabChanged.InvokeAsync(args);
            }
        }


        #region Layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "aside");
            // The fixed aside-menu class is always present, and any CssClass is combined with it.
            builder.AddAttribute(1, "class", CssHelper.Combine("aside-menu", CssClass));
            builder.AddAttribute(2, "b-bjajv9t3e7");

            // Each button gets its own odd sequence number because AddTabButton opens a region
            // with it. Sequence numbers inside a region restart, so the eight buttons can share
            // the same numbers 0 to 7.
            AddTabButton(builder, 3, "Головна", "static/media/Images/ServiceMenu/home-page.png", ServiceMenuTab.Main);
            builder.AddMarkupContent(4, "\n    ");
            AddTabButton(builder, 5, "Інкасація", "static/media/Images/ServiceMenu/paper-money.png", ServiceMenuTab.Encashment);
            builder.AddMarkupContent(6, "\n    ");
            AddTabButton(builder, 7, "Логи", "static/media/Images/ServiceMenu/edit-property.png", ServiceMenuTab.Logs);
            builder.AddMarkupContent(8, "\n    ");
            AddTabButton(builder, 9, "Сертифікат", "static/media/Images/ServiceMenu/certificate_2.png", ServiceMenuTab.Certificate);
            builder.AddMarkupContent(10, "\n    ");
            AddTabButton(builder, 11, "Пристрої", "static/media/Images/ServiceMenu/tools.png", ServiceMenuTab.Devices);
            builder.AddMarkupContent(12, "\n    ");
            AddTabButton(builder, 13, "Налаштування", "static/media/Images/ServiceMenu/wrench.png", ServiceMenuTab.Settings);
            builder.AddMarkupContent(14, "\n    ");
            AddTabButton(builder, 15, "Журнал задач", "static/media/Images/ServiceMenu/todo.png", ServiceMenuTab.Todos, itemCount: ToDoManager.ToDoCount);
            builder.AddMarkupContent(16, "\n    ");
            // Exit is the only button rendered without a UserRoleId parameter.
            AddTabButton(builder, 17, "Вихід", "static/media/Images/ServiceMenu/exit.png", ServiceMenuTab.Exit, withRole: false);

            builder.CloseElement();
        }

        /// <summary>
        /// Добавляет кнопку вкладки бокового меню.
        /// </summary>
        private void AddTabButton(RenderTreeBuilder builder, int sequence, string text, string imageSource, ServiceMenuTab tab, bool withRole = true, int? itemCount = null)
        {
            // The region gives this call its own sequence space, so the fixed numbers 0 to 7 below
            // stay stable between renders and do not clash with the other buttons.
            builder.OpenRegion(sequence);
            builder.OpenComponent<TabMenuButton>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddComponentParameter(2, "ImgSrc", imageSource);
            builder.AddComponentParameter(3, "CurrentTab", CurrentTab);
            builder.AddComponentParameter(4, "Tab", tab);
            // Parameters that are added only under a condition keep fixed sequence numbers (5 and
            // 7), so the renderer matches them correctly whether or not they are present.
            if (withRole)
                builder.AddComponentParameter(5, "UserRoleId", UserRoleId);
            // A new callback is created on every render, and OnTabSelected receives the tab value
            // that the button reports.
            builder.AddComponentParameter(6, "OnTabClick", EventCallback.Factory.Create<ServiceMenuTab>(this, OnTabSelected));
            if (itemCount.HasValue)
                builder.AddComponentParameter(7, "ItemCount", itemCount.Value);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        #endregion

    }
}
