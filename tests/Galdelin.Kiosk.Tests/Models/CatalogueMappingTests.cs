/*
 * Checks the path of server buttons through the program's mapper. Each ButtonInfo becomes a stored
 * Button, and that Button becomes the displayed ClientServiceButton. Display URLs join the media
 * catalogue and file name. The UpdateButtons request stores each image's id in its own column, and
 * those columns are then read back through the buttons repository.
 */
using AutoMapper;
using Galdelin.Kiosk.Data.Handlers.Requests.Services;
using Galdelin.Kiosk.Data.Model.Services;
using Galdelin.Kiosk.Data.Repository.Interfaces;
using Galdelin.Kiosk.Data.Repository.Services;
using Galdelin.Kiosk.Processing.ClientServices;
using Galdelin.Kiosk.Tests.Database;
using Galdelin.Kiosk.Tests.Services;
using Garvifen.BusinessObjects.Media;
using Garvifen.Common.BusinessObjects;
using MediatR;

namespace Galdelin.Kiosk.Tests.Models;

/// <summary>
/// The service catalogue's buttons as the services update brings them from the server (ButtonProfile
/// through the program's mapper), stored by the buttons' update request.
/// </summary>
[Collection(DatabaseCollection.Name)]
public class CatalogueMappingTests
{
    /// <summary>
    /// A media record in the buttons catalogue; the asserts below show its display URL as buttons/
    /// followed by the name.
    /// </summary>
    private static Multimedia Media(int id, string name) =>
        new() { MultimediaId = id, MultimediaCatalog = "buttons", MultimediaName = name, MultimediaMd5 = $"md5-{id}" };

    [Fact]
    public async Task Server_buttons_are_stored_with_their_images_and_shown_with_their_top_image()
    {
        // The database is built with the button, service-button, content and translation
        // repositories registered, for the mediator's request and the read-back below.
        await using var provider = await ServicesDatabase.BuildAsync(s => s
            .AddScoped<IButtonsRepository, ButtonsRepository>()
            .AddScoped<ServicesXButtonsRepisitory>()
            .AddScoped<ContentRepository>()
            .AddScoped<TranslationsRepository>());
        var mapper = provider.GetRequiredService<IMapper>();
        ButtonInfo[] fromServer =
        [
            new() { ID = 5, GroupId = 3, Name = "Utilities", Activated = true, UniversalImage = Media(1, "u.png"),
                TopButtonImage = Media(2, "t.png"), NormalImage = Media(3, "n.png"), ServiceIds = [] },
            new() { ID = 6, GroupId = 3, Name = "Mobile", UniversalImage = Media(4, "m.png"), ServiceIds = [] },
        ];

        List<Button> buttons = fromServer.Select(mapper.Map<Button>).ToList();
        // The display mapping starts from the stored Button, not from ButtonInfo, so an image the
        // server did not send shows as a null URL.
        List<ClientServiceButton> shown = buttons.Select(mapper.Map<ClientServiceButton>).ToList();
        await provider.GetRequiredService<IMediator>().Send(new UpdateButtons(buttons));

        Assert.Equal(("buttons/u.png", "buttons/t.png"), (shown[0].ImageUrl, shown[0].TopImageUrl));
        Assert.Equal(("buttons/m.png", null), (shown[1].ImageUrl, shown[1].TopImageUrl));
        var stored = (await provider.GetRequiredService<IButtonsRepository>().GetByIdsAsync([5, 6], default)).OrderBy(b => b.Id)
            .Select(b => (b.ImageId, b.UnivarsalImageId, b.NormalImageId, b.HotImageId, b.TopButtonImageId)).ToList();
        // Button 5 stores universal image 1 both as ImageId and UnivarsalImageId, normal image 3
        // and top image 2, with no hot image; button 6 has only its universal image 4.
        Assert.Equal([(1, 1, 3, null, 2), (4, 4, null, null, null)], stored);
    }
}
