namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ToDo;

public class GetToDoRequest
{
    public List<long> AvailiablesToDos { get; set; }
}
