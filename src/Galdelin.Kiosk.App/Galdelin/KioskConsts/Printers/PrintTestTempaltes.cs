/*
 * Holds fixed sample content for checking receipt printers: a plain text page, a barcode value, a
 * QR payload and a receipt in markup.
 */
namespace Galdelin.KioskConsts.Printers
{
    public static class PrintTestTempaltes
    {
        /// <summary>
        /// Covers upper and lower case Latin and Cyrillic letters, digits, a row of equals signs
        /// and one paragraph far wider than a paper line, to check character output and wrapping.
        /// </summary>
        public const string TestPrint = @"ABCDEFGHIJ
KLMNOPQRST
UVWXYZ

abcdefghij
klmnopqrst
uvwxyz

1234567890

АБВГДЕЄЖЗИ
ІЇЙКЛМНОПР
СТУФХЦЧШЩЮ
ЯЬ

абвгдеєжзи
іїйклмнопр
стуфхцчшщю
яь

================================================
Це дуже довгий рядок тексту, створений спеціально для тестування переносу тексту на термопринтері, щоб побачити, чи коректно працює перенос рядків та чи немає проблем з відступами від країв паперу. Будь ласка, перевірте, чи текст друкується правильно по всій ширині.
";

        public const string TestPrintBarcode = "12345678";
        public const string TestPrintQR = "https://kiosk.example";

        /// <summary>
        /// An XML document that declares windows-1251 encoding, with a check root whose b and font
        /// elements, font carrying an align attribute, mark bold and aligned text; doubled quotes
        /// put a quote inside the verbatim string.
        /// </summary>
        public const string TestRecipt = @"<?xml version=""1.0"" encoding=""windows-1251""?>
<check>
<b><font align=""center"">Квитанцiя # (ID)  47262367070984</font></b><font align=""left"">ТОВ ФК ""ПРИКЛАД"" ЄДРПОУ 00000000
м. Київ, вул. Зразкова, 1</font>
<b>ПТКС: </b>11004
<b>Адреса: </b>м. Зразкове, Центральна, 1
<b>Дата та час: </b>01.05.2025 12:24:17
<b>ПЛАТНИК: </b>380000000000
<b>Отримано: </b>10,00 грн.
<b>Сума переказу: </b>8,00 грн.
<b>Комiсiя: </b>2,00 грн.
<b>ОТРИМУВАЧ: </b>ТОВ ""Зразок Фінанс""
р/р 000000000 в АТ ""ЗРАЗКОВИЙ БАНК"" У М. КИЄВI
<b>ЄДРПОУ:</b>00000001
<b>Призначення: </b> 
<b>Унiкальний код транз. в ПС:</b> 
""ВПС ""DEMOPAY""
Послуги наданi за договором оферти

Iнформацiйно-довiдкова служба:
(000)000-00-01; (000)000-00-02;
(000)000-00-03; (000)000-00-04;
</check>";
    }
}
