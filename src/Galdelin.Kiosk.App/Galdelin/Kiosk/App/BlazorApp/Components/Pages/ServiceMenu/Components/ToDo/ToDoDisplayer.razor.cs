namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.ToDo
{
    using Garvifen.BusinessObjects.KioskToDo;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.Extensions.Logging;
    using Galdelin.Kiosk.App.BlazorApp.Components.Base;
    using global::Interfaces.KioskToDo;

    /// <summary>
    /// Represents a component for displaying and managing To-Do items.
    /// </summary>
    public class ToDoDisplayer : BaseComponent
    {
        /// <summary>
        /// Gets or sets the To-Do manager.
        /// </summary>
        [Inject]
        public IToDoManager ToDoManager { get; set; } = null!;

        /// <summary>
        /// Gets or sets the DB manager for fetching todo's data.
        /// </summary>
        [Inject]
        public global::Interfaces.DB.IDBToDos ToDoDBManager { get; set; } = null!;

        /// <summary>
        /// Gets or sets the service menu context.
        /// </summary>
        [Inject]
        public Galdelin.Kiosk.Common.Interfaces.ServiceMenu.IServiceMenuContext ServiceMenuContext { get; set; }
            = null!;

        private IEnumerable<ToDoItem> ToDoItems => this.ToDoManager.ToDoItems!;

        /// <summary>
        /// A user id of 0 disables both actions. Reject and Complete check this themselves, so
        /// nothing is changed or saved without a user.
        /// </summary>
        protected bool ActionsDisabled => this.ServiceMenuContext.UserIdValue == 0;

        protected override void OnInitialized()
        {
            base.OnInitialized();
            this.SubscribeState(this.ToDoManager);
        }

        /// <summary>
        /// Method that reject To-Do item.
        /// </summary>
        /// <param name="item">Item should be rejected.</param>
        private async Task Reject(ToDoItem item)
        {
            try
            {
                // The check comes first inside the try, so it returns before any field of the item
                // is changed.
                if (this.ActionsDisabled)
                {
                    return;
                }

                // The status is stored as a byte id. The item is changed in memory before the
                // database call, so if UpdateKioskToDoAsync throws, the error is logged and the
                // object keeps the new status and user id.
                item.ToDoStatusId = (byte)ToDoStatuses.Rejected;
                item.UserId = this.ServiceMenuContext.UserIdValue;
                await this.ToDoDBManager.UpdateKioskToDoAsync(item);
            }
            catch (System.Exception ex)
            {
                this.Logger.Error(ex, null);
            }
        }

        /// <summary>
        /// Method that complete To-Do item.
        /// </summary>
        /// <param name="item">Item should be completed.</param>
        private async Task Complete(ToDoItem item)
        {
            try
            {
                if (this.ActionsDisabled)
                {
                    return;
                }

                // These are the same steps as in Reject, with the Completed status.
                item.ToDoStatusId = (byte)ToDoStatuses.Completed;
                item.UserId = this.ServiceMenuContext.UserIdValue;
                await this.ToDoDBManager.UpdateKioskToDoAsync(item);
            }
            catch (System.Exception ex)
            {
                this.Logger.Error(ex, null);
            }
        }

        /// <summary>
        /// Triggered when a component is Unloaded.
        /// </summary>
        public override void Unloaded()
        {
            base.Unloaded();
            // The send runs on a background task that is not awaited, so unloading does not wait
            // for the server call to finish.
            _ = Task.Run(async () => { await this.ToDoManager.SendToDosToServerAsync(); });
        }

        /// <summary>
        /// Builds the markup of the To-Do list.
        /// </summary>
        /// <param name="builder">The render tree builder.</param>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "todo-page");
            builder.AddMarkupContent(
                2,
                "<header class=\"todo-header\"><div class=\"todo-header-grid\"><div>Опис завдання:</div>\n" +
                "<div>Статус:</div>\n" +
                "<div class=\"actions-hed\">Дії:</div></div></header>\n");

            builder.OpenElement(3, "main");
            builder.AddAttribute(4, "class", "todo-list");

            foreach (var item in this.ToDoItems)
            {
                builder.OpenComponent<ToDoItemComponent>(5);
                builder.AddComponentParameter(6, "Item", item);
                builder.AddComponentParameter(7, "OnReject", EventCallback.Factory.Create<ToDoItem>(this, this.Reject));
                builder.AddComponentParameter(8, "OnComplete", EventCallback.Factory.Create<ToDoItem>(this, this.Complete));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
