/*
 * States of a to-do item; New is zero and is the default.
 */
namespace Garvifen.BusinessObjects.KioskToDo
{
    public enum ToDoStatuses
    {
        New,
        Accepted,
        Rejected,
        Completed,
    }
}
