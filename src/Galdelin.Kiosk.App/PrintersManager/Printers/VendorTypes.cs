/*
 * Gives printer vendor names numeric IDs, with Default as zero; the enum has no access modifier,
 * so it is internal to its assembly.
 */
namespace PrintersManager.Printers
{
    enum VendorTypes
    {
        Default = 0x0,      // Vendors Id
        Winspu = 0x483,     //Winspu
        Swecoin = 0x8CC,    //Swecoin
        Citizen = 0xAAA,    //Citizen
        Custom = 0xDD4,     //Custom
        Seika = 0x1232,     //Seika
        Fujitsu = 0x13EA,   //Fujitsu
        Eclipse = 0x16F5,   //Eclipse
        Star = 0x519        // Star
    }
}
