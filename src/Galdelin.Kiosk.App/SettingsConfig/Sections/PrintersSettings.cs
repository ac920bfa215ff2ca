/*
 * Receipt printer options: the configured printers (the first is the default one), whether the
 * kiosk may work without a printer or through the printer manager, how many encashment checks to
 * print and in which form, the QR error correction level, and raster printing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Garvifen.BusinessObjects.Printers;
using Gma.QrCodeNet.Encoding;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class PrintersSettings : SettingsSection
    {
        private ObservableCollection<PrinterTypeSettings> _printers = new ObservableCollection<PrinterTypeSettings>();
        private bool _workWithoutPrinter;
        private bool _usePrinterManager;
        private int _encashCheckCount = 1;
        private EncashmentCheckType _encashmentCheckType = EncashmentCheckType.Default;
        private ErrorCorrectionLevel _qrErrorCorrectionLevel = ErrorCorrectionLevel.M;
        private bool _showAddPrintersButtons;
        private bool _printAsRasterImage;

        public ObservableCollection<PrinterTypeSettings> Printers { get => _printers; set => Set(ref _printers, value); }

        /// <summary>The printer at the given place in Printers.</summary>
        public PrinterTypeSettings this[int index]
        {
            get => Printers[index];
            set => Printers[index] = value;
        }

        /// <summary>The first printer; setting it replaces the first one, or adds it to an empty list.</summary>
        [XmlIgnore]
        public PrinterTypeSettings DefaultPrinter
        {
            get => Printers.FirstOrDefault();
            set
            {
                if (Printers.Count == 0) Printers.Add(value);
                else Printers[0] = value;
            }
        }

        public bool WorkWithoutPrinter { get => _workWithoutPrinter; set => Set(ref _workWithoutPrinter, value); }
        public bool UsePrinterManager { get => _usePrinterManager; set => Set(ref _usePrinterManager, value); }
        public int EncashCheckCount { get => _encashCheckCount; set => Set(ref _encashCheckCount, value); }
        public EncashmentCheckType EncashmentCheckType { get => _encashmentCheckType; set => Set(ref _encashmentCheckType, value); }
        public ErrorCorrectionLevel QrErrorCorrectionLevel { get => _qrErrorCorrectionLevel; set => Set(ref _qrErrorCorrectionLevel, value); }
        public bool ShowAddPrintersButtons { get => _showAddPrintersButtons; set => Set(ref _showAddPrintersButtons, value); }
        public bool PrintAsRasterImage { get => _printAsRasterImage; set => Set(ref _printAsRasterImage, value); }
    }
}
