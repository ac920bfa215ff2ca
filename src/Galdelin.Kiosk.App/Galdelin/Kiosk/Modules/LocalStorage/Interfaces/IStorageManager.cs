/*
 * The local storage service: the Storage object kept in the kiosk's XML storage file, and Save,
 * which writes it back. StorageManager implements it.
 */
namespace Galdelin.Kiosk.Modules.LocalStorage.Interfaces;

public interface IStorageManager
{
    Storage Storage { get; set; }

    void Save(bool throwEx = true);
}
