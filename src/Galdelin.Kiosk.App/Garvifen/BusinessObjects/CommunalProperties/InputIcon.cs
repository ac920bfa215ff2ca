/*
 * Icons for input fields, where None (0) means no icon.
 */
namespace Garvifen.BusinessObjects.CommunalProperties
{
    public enum InputIcon
    {
        None = 0,

        Tag = 1,

        GreenTag = 2,

        Person = 3,

        Number = 4,

        // Other names the callers use for the members above.
        NotSet = None
    }
}
