/*
 * Collects the raw byte sequences written to receipt printers, each a public static array that
 * print code sends as-is or follows with argument bytes of its own. Entries fall into families
 * that share a leading byte or two and differ only in what follows, and several names hold
 * identical contents as separate arrays. The fields are static and not readonly, so each array is
 * one shared instance: reassigning a field or writing into an element changes what every later
 * caller sends.
 */
namespace Interfaces.Printers
{
    public static class PrinterCommands
    {
        //COMMANDS
        public static byte[] None = new byte[] { 0x00 };
        /// <summary>
        /// Single-byte entries such as LF and CR are complete on their own and need nothing
        /// appended.
        /// </summary>
        public static byte[] LF = new byte[] { 0x0A };                          //Line Feed
        public static byte[] FF = new byte[] { 0x0C };
        public static byte[] CR = new byte[] { 0x0d };                          //Carriage Return
        public static byte[] RS = new byte[] { 0x1E };
        public static byte[] ENQ = new byte[] { 0x05 };
        /// <summary>
        /// This array holds two bytes only, so any value the request takes is not part of it and
        /// must be sent after it.
        /// </summary>
        public static byte[] DLE_ENQ_n = new byte[] { 0x10, 0x05 };

        /// <summary>
        /// These ten bytes go out as one block, and their number is fixed here, so changing the set
        /// of requests means editing this literal.
        /// </summary>
        public static byte[] DLE_DC4 = new byte[] { 0x10, 0x14, 0x08, 0x01, 0x03, 0x14, 0x01, 0x06, 0x02, 0x08 };   //СТАТУС с кодами n: 1, 2, 3

        /// <summary>
        /// DLE_EOT and DLE_EOT_n hold the same two bytes in separate arrays, so changing one leaves
        /// the other as it is.
        /// </summary>
        public static byte[] DLE_EOT = new byte[] { 0x10, 0x04 };               //СТАТУС ПРИНТЕРА
        public static byte[] DLE_EOT_n = new byte[] { 0x10, 0x04 };             //Передача состояния принтера
        /// <summary>
        /// DLE_EOT_1 and DLE_EOT_14 are DLE_EOT with one more byte already appended, so they are
        /// sent with nothing after them.
        /// </summary>
        public static byte[] DLE_EOT_1 = new byte[] { 0x10, 0x04, 0x01 };       //СТАТУС ПРИНТЕРА 
        public static byte[] DLE_EOT_14 = new byte[] { 0x10, 0x04, 0x14 };      //СТАТУС ОШИБОК ПРИНТЕРА 

        /// <summary>
        /// This is the lone leading byte with which most of the ESC_ entries below begin.
        /// </summary>
        public static byte[] ESC = new byte[] { 0x1B };

        public static byte[] ESC_i = new byte[] { 0x1B, 0x69 };                        //ПОЛНАЯ ОТРЕЗКА    
        public static byte[] ESC_a = new byte[] { 0x1B, 0x61 };                        //Обрезка чека     
        public static byte[] ESC_S = new byte[] { 0x1B, 0x53 };                        //Обрезка чека     
        public static byte[] ESC_RV = new byte[] { 0x1D, 0x5C };                        //ПОЛНАЯ ОТРЕЗКА    

        /// <summary>
        /// The trailing zero byte is already included, so nothing has to follow it.
        /// </summary>
        public static byte[] ESC_O = new byte[] { 0x1b, 0x4f, 0x00 };                        //ПОЛНАЯ ОТРЕЗКА    
        /// <summary>
        /// ESC_s carries the same two bytes as ESC_S; the names differ only in case, not in what is
        /// sent.
        /// </summary>
        public static byte[] ESC_s = new byte[] { 0x1B, 0x53 };
        public static byte[] ESC_d = new byte[] { 0x1B, 0x64 };
        public static byte[] ESC_t = new byte[] { 0x1B, 0x74 };
        public static byte[] ESC_v = new byte[] { 0x1B, 0x76 };
        public static byte[] ESC_p = new byte[] { 0x1B, 0x70 };
        /// <summary>
        /// ESC_SP and ESC_SP_n are equal byte for byte. The width named in the comment is not in
        /// the array and has to be sent after it.
        /// </summary>
        public static byte[] ESC_SP = new byte[] { 0x1B, 0x20 };                //Устанавливает интервал между знаками на ширину n 

        //Set print mode
        public static byte[] ESC_mode = new byte[] { 0x1B, 0x21 };          //Установка режима печати

        public static byte[] ESC_pos = new byte[] { 0x1B, 0x24 };

        public static byte[] ESC_under = new byte[] { 0x1B, 0x2D };             //Установка режима подчеркивания

        public static byte[] ESC_def = new byte[] { 0x1B, 0x32 };                   //Установить межстрочный интервал по умолчанию

        public static byte[] ESC_M_n = new byte[] { 0x1B, 0x4D };               //Выбирает шрифт из шрифтов A-E

        public static byte[] ESC_RS_E = new byte[] { 0x1B, 0x1E, 0x46 };

        public static byte[] ESC_E_n = new byte[] { 0x1B, 0x45 };               //Установка режима выделения

        /// <summary>
        /// Holds the same two bytes as ESC_a, in a separate array.
        /// </summary>
        public static byte[] ESC_a_n = new byte[] { 0x1B, 0x61 };               //Выбор положения выравнивания

        public static byte[] ESC_h_p = new byte[] { 0x1B, 0x44 };                   //Задает горизонтальные позиции печати при печати строковых данных

        public static byte[] ESC_SP_n = new byte[] { 0x1B, 0x20 };              //Ставит пробелы

        public static byte[] ESC_4_n = new byte[] { 0x1B, 0x34 };                   //Выбор английской буквенно-цифровой Standart или Special

        public static byte[] ESC_J_n = new byte[] { 0x1B, 0x4a };                //Промотка и печать одной строки

        public static byte[] ESC_V_n = new byte[] { 0x1B, 0x56 };               //Печатает символы двойной высоты

        /// <summary>
        /// ESC_n and ESC_p_vfd hold equal contents.
        /// </summary>
        public static byte[] ESC_n = new byte[] { 0x1B, 0x3D };                 //Устанавливаем, подключен ли хост к устройству

        public static byte[] ESC_G_n = new byte[] { 0x1B, 0x47 };               //Установка или отмена режима подчеркивания

        public static byte[] ESC_R_n = new byte[] { 0x1B, 0x52 };               //Выберите таблицу интернационального набора символов

        public static byte[] ESC_l_sp = new byte[] { 0x1B, 0x33 };

        public static byte[] ESC_p_vfd = new byte[] { 0x1B, 0x3D };

        public static byte[] ESC_T_n = new byte[] { 0x1B, 0x54 };

        public static byte[] ESC_t_n = new byte[] { 0x1B, 0x74 };

        public static byte[] ESC_E_nEnd = new byte[] { 0x1B, 0x46 };

        /// <summary>
        /// These fourteen bytes include every trailing value, so the printer receives the whole
        /// setting in one write, and any change to it means editing this literal in place.
        /// </summary>
        public static byte[] ESC_B_S = new byte[] { 0x1B, 0x42, 0x53, 0x00,
                                                                0x00, 0x00, 0x00, 0x00,
                                                                0x00, 0x00, 0x90, 0x06,
                                                                0x02, 0x02 };        //Задает размер окна

        /// <summary>
        /// These four bytes end in zero and share their first two bytes with ESC_B_S but differ in
        /// the third.
        /// </summary>
        public static byte[] ESC_B_W_n = new byte[] { 0x1B, 0x42, 0x57, 0x00 };

        public static byte[] ESC_AND = new byte[] { 0x1B, 0x40 };               //ИНИЦИАЛИЗАЦИЯ ПРИНТЕРА        

        public static byte[] ESC_WHAT = new byte[] { 0x1B, 0x3F };              //Delete user-defined characters

        public static byte[] ESC_BRACE_n = new byte[] { 0x1B, 0x7B };

        /// <summary>
        /// Holds the same bytes as ESC_under; the trailing comma in the initializer adds no
        /// element, so the array has two bytes.
        /// </summary>
        public static byte[] ESC_DASH_n = new byte[] { 0x1B, 0x2D, };               //Вкл/Откл подчеркивания

        public static byte[] ESC_RS = new byte[] { 0x1B, 0x52, 0x53, };

        /// <summary>
        /// The ESC_ENQ_ entries share their first two bytes and differ only in the third, each a
        /// fixed three-byte sequence.
        /// </summary>
        public static byte[] ESC_ENQ_c = { 0x1B, 0x05, 0x63 };

        public static byte[] ESC_ENQ_001 = { 0x1B, 0x05, 0x01 };

        public static byte[] ESC_ENQ_002 = { 0x1B, 0x05, 0x02 };

        public static byte[] ESC_ENQ_006 = { 0x1B, 0x05, 0x06 };

        public static byte[] ESC_ENQ_007 = { 0x1B, 0x05, 0x07 };

        public static byte[] ESC_ENQ_009 = { 0x1B, 0x05, 0x09 };

        /// <summary>
        /// Begins with the two bytes of ESC_mode and adds a fixed third byte, so no argument
        /// follows it.
        /// </summary>
        public static byte[] ESC_Font1 = { 0x1B, 0x21, 0x05 };


        public static byte[] GS_h = new byte[] { 0x1d, 0x68 };                //Высота шрифта штрихкода

        /// <summary>
        /// GS_k has its third byte fixed, whereas GS_k_m_n below holds only the first two and
        /// leaves the rest to the caller.
        /// </summary>
        public static byte[] GS_k = new byte[] { 0x1d, 0x6b, 0x45 };           //Установливает стиль QR

        public static byte[] GS_w = new byte[] { 0x1d, 0x77 };                  //width barcode

        public static byte[] GS_Code_A = new byte[] { 0x7b, 0x42 };

        /// <summary>
        /// The three HRI_ entries are GS_H with one byte appended, and they differ only in that
        /// last byte.
        /// </summary>
        public static byte[] HRI_AbovBarcode = new byte[] { 0x1d, 0x48, 0x31 };  //Напечатать символ над штрих-кодом

        public static byte[] HRI_BelowBarcode = new byte[] { 0x1d, 0x48, 0x32 };  //Напечатать символ под штрих-кодо
        public static byte[] HRI_Both = new byte[] { 0x1d, 0x48, 0x33 };

        /// <summary>
        /// GS_c_s and GS_WOW_n hold the same two bytes.
        /// </summary>
        public static byte[] GS_c_s = new byte[] { 0x1d, 0x21 }; //FONT FOR BARCODE

        public static byte[] GS_H = new byte[] { 0x1d, 0x48 };                //Устанавливает вертикальный отступ от верха

        /// <summary>
        /// GS_V_0 is two bytes, while GS_V_m_n below starts with the same two and already carries
        /// two more.
        /// </summary>
        public static byte[] GS_V_0 = new byte[] { 0x1d, 0x56 }; //Полная обрезка

        public static byte[] GS_L = new byte[] { 0x1d, 0x4c };                  //Horisontal Indent

        public static byte[] GS_WOW_n = new byte[] { 0x1d, 0x21 };              //Set Font Size

        public static byte[] GS_V_m_n = new byte[] { 0x1d, 0x56, 0x42, 0x00 };

        public static byte[] GS_k_m_n = new byte[] { 0x1d, 0x6b, };

        public static byte[] GS_ASB_F = new byte[] { 0x1d, 0xe0, 0x0F };        //(Не работает) Включить/Выключить проверку подключения монитора

        public static byte[] GS_I_n = new byte[] { 0x1d, 0x49 };                //Тип принтера

        public static byte[] GS_e_n = new byte[] { 0x1d, 0x65 };                //Включение функции для 9 контакта

        public static byte[] GS_P_x_y = new byte[] { 0x1d, 0x50 };              //Установка вертикальной и горизонтальной моц единиц

        public static byte[] GS_R_0 = new byte[] { 0x1D, 0x52, 0x30 };          //Для TPlus (не Х).Выбор страны

        /// <summary>
        /// GS_a_n_E and GS_a_n_1 share their first two bytes and differ only in the third.
        /// </summary>
        public static byte[] GS_a_n_E = new byte[] { 0x1d, 0x61, 0x0E };

        public static byte[] GS_a_n_1 = new byte[] { 0x1d, 0x61, 0x01 };

        public static byte[] GS_B_n = new byte[] { 0x1d, 0x62 };

        public static byte[] GS_r_n = new byte[] { 0x1d, 0x72 };

        public static byte[] GS_t = new byte[] { 0x1B, 0x1d, 0x74 };                //Select Character Code Table
        /// <summary>
        /// GS_t_A is GS_t with one more byte appended, so it is sent with nothing after it.
        /// </summary>
        public static byte[] GS_t_A = new byte[] { 0x1B, 0x1d, 0x74, 0x0a };        //Select Character Code Table
    }
}
