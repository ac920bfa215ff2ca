using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Galdelin.Kiosk.App;
using Galdelin.Kiosk.Data.Handlers.Requests.Users;
using Galdelin.Kiosk.Data.Model;
using Galdelin.Kiosk.Tests.Printers;
using Garvifen.BusinessObjects.KioskToDo;
using Garvifen.BusinessObjects.Printers;
using Interfaces.Authorizer;
using Interfaces.DB;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using MediatR;
using Microsoft.EntityFrameworkCore;
using SettingsConfig;

namespace Galdelin.Kiosk.Tests.ServiceMenuAndCashDeskScreens;

/// <summary>
/// xUnit runs test classes sharing this collection name one at a time, not alongside each other.
/// </summary>
[Collection("ServiceMenuAndCashDeskScreens")]
public class ServiceMenuFlowTests
{
    [Fact]
    public async Task Engineer_signs_in_after_a_wrong_password_and_works_through_the_tabs()
    {
        string root = TestPaths.NewRoot();
        using var printer = new SerialPrinterStandIn(root);
        WebApplication app = Program.BuildApp(TestPaths.Args(root, TestPaths.FreeUrl()));
        // The settings are the process's: the printer on the stand-in's port for this start only.
        var printers = app.Services.GetRequiredService<SettingsManager>().Settings.PrintersSettings.Printers;
        // A new list holding the current printers, so the entries survive the Clear below and can
        // be put back.
        List<PrinterTypeSettings> before = [.. printers];
        printers.Clear();
        printers.Add(new PrinterTypeSettings { Type = "Epson", Port = printer.Port, CutAfterPrint = true });
        await app.StartAsync();
        try
        {
            // The engineers and the to-dos as the server's syncs store them (the password as its MD5).
            string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("2580")));
            // The mediator comes from a scope that is disposed once the users are sent.
            using (IServiceScope scope = app.Services.CreateScope())
                await scope.ServiceProvider.GetRequiredService<IMediator>().Send(new UpdateUsers(
                [
                    new User { Id = 5, Login = "eng", Name = "Engineer", Password = hash, UserRoleId = 7 },
                    new User { Id = 6, Login = "cash", Name = "Collector", Password = hash, UserRoleId = 1 },
                ]));
            var toDos = app.Services.GetRequiredService<IDBToDos>();
            await toDos.UpsertKioskToDoAsync(new KioskToDoItem { KioskTaskId = 41, Message = "Замінити рулон" });
            await toDos.UpsertKioskToDoAsync(new KioskToDoItem { KioskTaskId = 42, Message = "Почистити купюроприймач" });
            var authorizer = app.Services.GetRequiredService<IAuthorizer>();

            await using Browser browser = await Browser.OpenServiceMenuAsync(app.Urls.First());
            await browser.WaitForTextAsync("Пароль:");
            await browser.TypeAsync("eng");
            await browser.TapSelectorAsync(".password-line .mi-overlay");
            // Off by one digit from "2580", so the first attempt fails and raises the counter to
            // 1.
            await browser.TypeAsync("2581");
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForTextAsync("Невірний логін або пароль! Вказані невірні дані. Після 3 невдалих спроб термінал буде заблоковано.");
            Assert.Equal(1, authorizer.GetFailedAttempts());

            // "Стерти" removes one character: "2581" becomes "258", and typing "0" makes it the
            // right "2580".
            await browser.TapSelectorAsync(".password-line .mi-overlay");
            await browser.TapAsync("Стерти");
            await browser.TypeAsync("0");
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForAsync("location.pathname.endsWith('/ServiceMenu/Main')", "the main menu");
            // A successful sign-in sets the failed-attempt count back to zero.
            Assert.Equal(0, authorizer.GetFailedAttempts());

            // Main tab: the kiosk's information, the validator's and the printer's buttons.
            await browser.TapTabAsync("Головна");
            await browser.WaitForTextAsync("Версія ПЗ:");
            // Until reinitialised, the validator's status reads unknown.
            await browser.WaitForTextAsync("NullValidator v1.0 (NullPort)Статус: Невідомо");
            await browser.TapAsync("Реініціалізація");
            await browser.WaitForTextAsync("Статус: Робочий (ОК)");
            await browser.TapInAsync(".printers", "Тест");
            for (int i = 0; i < 40 && !Encoding.ASCII.GetString(printer.Printed()).Contains("ABCDEFGHIJ"); i++)
                await Task.Delay(250);
            // Asserted again after the loop, so a timeout fails here rather than passing silently.
            Assert.Contains("ABCDEFGHIJ", Encoding.ASCII.GetString(printer.Printed()));

            // Encashment with an empty stacker, and the receipt's e-mail without an address, then with one.
            await browser.TapTabAsync("Інкасація");
            await browser.WaitForTextAsync("Інкасація не може бути проведена. Купюри в стекері відсутні");
            await browser.TapAsync("Відіслати чек на e-mail");
            await browser.WaitForTextAsync("Вкажiть пошту, куди вiдправити");
            // The address typed on the Latin pop-up keyboard the e-mail box opens goes to the send.
            await browser.TapSelectorAsync(".email-wrapper .mi-overlay");
            await browser.TypeAsync("eng@kiosk.test");
            await browser.TapAsync("ДАЛІ");
            await browser.WaitForTextAsync("eng@kiosk.test");
            await browser.TapAsync("Відіслати чек на e-mail");
            await browser.WaitForAsync("!document.body.innerText.includes('Вкажiть пошту')", "the address sent on");

            // Today's log, newest first, then its errors only.
            await browser.TapTabAsync("Логи");
            // The encashment refused a moment ago on the other tab is logged as an information
            // line.
            await browser.WaitForTextAsync("Інкасація не може бути проведена. Причина: відсутні купюри в стекері");
            await browser.TapAsync("Error");
            await browser.WaitForAsync("!document.body.innerText.includes('Причина: відсутні купюри')", "the information lines left out");

            // To-do list: one done, one refused, kept with the engineer's id.
            await browser.TapTabAsync("Журнал задач");
            await browser.WaitForTextAsync("Почистити купюроприймач");
            // The first item is marked done and the second refused.
            await browser.TapInAsync(".todo-item:nth-child(1)", "✔");
            await browser.TapInAsync(".todo-item:nth-child(2)", "✖");
            await browser.WaitForTextAsync("Виконано");
            await browser.WaitForTextAsync("Відхилено");
            // Neither to-do is open any longer; both are queued to send with user 5, the engineer
            // who signed in. A missing user id reads as 0 and fails the match.
            Assert.Empty(await toDos.GetKioskToDosAsync());
            Assert.Equal([(41L, (int)ToDoStatuses.Completed, 5L), (42L, (int)ToDoStatuses.Rejected, 5L)],
                (await toDos.GetToDosToSendAsync()).OrderBy(t => t.ToDoId).Select(t => (t.ToDoId, t.ToDoStatusId, t.UserId ?? 0)));
        }
        finally
        {
            // kiosk.db is the process's: the engineers and the to-dos leave with this kiosk.
            await using (var context = app.Services.GetRequiredService<IKioskDbContextFactory>().CreateDbContext())
            {
                // Deleted by the ids this test inserted, leaving other rows in the shared database
                // alone.
                await context.Users.Where(u => u.Id == 5 || u.Id == 6).ExecuteDeleteAsync();
                await context.KioskToDos.Where(t => t.Id == 41 || t.Id == 42).ExecuteDeleteAsync();
            }
            // The app is stopped before the printer list is restored.
            await app.StopAsync();
            // The same list instance the settings hold is refilled, so the restored printers are
            // what the settings see.
            printers.Clear();
            foreach (PrinterTypeSettings setting in before)
                printers.Add(setting);
        }
    }
}
