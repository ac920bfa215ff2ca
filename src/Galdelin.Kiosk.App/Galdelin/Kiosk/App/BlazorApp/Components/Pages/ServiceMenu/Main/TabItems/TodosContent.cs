/*
 * Renders the to-do tab: a group box with the task list display and a button that reloads tasks
 * from the server. A click disables the button and starts the load on a background task without
 * awaiting it. A finally block enables the button again whether the load succeeds or fails. Every
 * change to the disabled flag goes through SetUpdateTasksDisable, which also requests a re-render.
 */
using System;
using System.Threading.Tasks;
using Galdelin.Kiosk.App.BlazorApp.Components.GlobalComponents;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Components.ToDo;
using Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Data;
using Interfaces.KioskToDo;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.App.BlazorApp.Components.Pages.ServiceMenu.Main.TabItems
{
    public class TodosContent : BaseMenuTab
    {
        /// <summary>
        /// Обработчик списка задач.
        /// </summary>
        [Inject]
        public IToDoManager ToDoManager { get; set; }


        /// <summary>
        /// Блокировка кнопки обновления задач.
        /// </summary>
        protected bool UpdateTasksDisable { get; set; }


        #region Events

        /// <summary>
        /// Обновление задач с сервера.
        /// </summary>
        private Task OnUpdateTasksClick()
        {
            // Clicks that arrive while a load is still running are ignored, so this button starts
            // only one load at a time.
            if (UpdateTasksDisable) return Task.CompletedTask;

            SetUpdateTasksDisable(true);
            // The load is started and not awaited, so the handler returns at once and the returned
            // completed task says nothing about how the load ended.
            Task.Run(async () =>
            {
                try
                {
                    await ToDoManager.LoadToDosAsync();
                }
                catch (Exception ex)
                {
                    // A failed load is only logged; the operator sees no error, only the button
                    // becoming enabled again.
                    Logger.Error(ex, ex.Message);
                }
                finally
                {
                    // This runs on the background task and must run even after a failure,
                    // otherwise the button would stay disabled for good.
                    SetUpdateTasksDisable(false);
                }
            });

            return Task.CompletedTask;
        }

        #endregion


        #region Controls actions

        /// <summary>
        /// Устанавливает состояние кнопки обновления задач.
        /// </summary>
        protected void SetUpdateTasksDisable(bool value)
        {
            UpdateTasksDisable = value;
            // The method is called from the click handler and from the background task, so the
            // re-render request goes through StateHasChangedOnUi in both cases.
            StateHasChangedOnUi();
        }

        #endregion


        #region Layout

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content-host");
            builder.AddAttribute(2, "b-yk89fi2fo5");

            builder.OpenComponent<GroupBox>(3);
            builder.AddComponentParameter(4, "Header", "Завдання до виконання");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<ToDoDisplayer>(6);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(7, "\n\n    ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "command-buttons");
            builder.AddAttribute(10, "b-yk89fi2fo5");

            builder.OpenComponent<Button>(11);
            builder.AddComponentParameter(12, "Text", "Оновити завдання з серверу");
            // Disabled is read at render time, so the button only changes state after the
            // re-render that SetUpdateTasksDisable requests.
            builder.AddComponentParameter(13, "Disabled", UpdateTasksDisable);
            builder.AddComponentParameter(14, "CssClass", "command-btn");
            builder.AddComponentParameter(15, "OnClickAction", EventCallback.Factory.Create(this, new Func<Task>(OnUpdateTasksClick)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
