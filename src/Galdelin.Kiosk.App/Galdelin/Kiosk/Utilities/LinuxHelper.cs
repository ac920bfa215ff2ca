/*
 * Reads the Linux machine identifier from /etc/machine-id.
 */
namespace Galdelin.Kiosk.Utilities;

public class LinuxHelper
{
    public static string GetMachineId()
    {
        try
        {
            var filePath = "/etc/machine-id";
            if (File.Exists(filePath))
            {
                // Trimming removes the trailing newline, so callers get a bare identifier.
                return File.ReadAllText(filePath).Trim(); // Читаємо значення і видаляємо пробіли
            }

            // A missing file and a read error both give an empty string. The cause is only written
            // to the console, not thrown.
            Console.WriteLine("Файл machine-id не знайдено!");
            
            return string.Empty;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Сталася помилка: " + ex.Message);
            
            return string.Empty;
        }
    }
}
