/*
 * Holds the current text style for receipt printing and notifies listeners when it changes. Each
 * styling property stores its value and raises its own event from the setter on every assignment,
 * even when the value is the same. The byte-array command properties and the QrCode, Barcode and
 * BarcodeTypeC flags are plain properties that raise nothing. The static GetFont and
 * GetStringFormat turn a settings instance into System.Drawing objects for rendering receipt text.
 */
using System;
using System.Drawing;

namespace Interfaces.Printers
{
    public class FontSettings
    {
        #region === Events ===

        /// <summary>
        /// Raised synchronously from the matching setter, with this instance as sender and
        /// EventArgs.Empty; a handler reads the new value from the property.
        /// </summary>
        public event EventHandler CharSizeChanged;
        public event EventHandler BoldChanged;
        public event EventHandler ItalicChanged;
        public event EventHandler UnderlineChanged;
        public event EventHandler CharSpacingChanged;
        public event EventHandler AlignTypeChanged;
        public event EventHandler FontChanged;
        public event EventHandler RotationChanged;
        public event EventHandler InvertingChanged;
        public event EventHandler SmoothingChanged;
        public event EventHandler CharacterCodeChanged;
        public event EventHandler CharSetChanged;

        #endregion
        #region === Methods ===

        /// <summary>
        /// The null check skips raising when nobody has subscribed. Otherwise every handler runs
        /// before the setter returns, and an exception from a handler escapes the assignment after
        /// the field has already changed.
        /// </summary>
        private void OnCharSizeChanged()
        {
            if (CharSizeChanged != null) CharSizeChanged(this, EventArgs.Empty);
        }

        private void OnBoldChanged()
        {
            if (BoldChanged != null) BoldChanged(this, EventArgs.Empty);
        }

        private void OnItalicChanged()
        {
            if (ItalicChanged != null) ItalicChanged(this, EventArgs.Empty);
        }

        private void OnUnderlineChanged()
        {
            if (UnderlineChanged != null) UnderlineChanged(this, EventArgs.Empty);
        }

        private void OnCharSpacingChanged()
        {
            if (CharSpacingChanged != null) CharSpacingChanged(this, EventArgs.Empty);
        }

        private void OnAlignTypeChanged()
        {
            if (AlignTypeChanged != null) AlignTypeChanged(this, EventArgs.Empty);
        }

        private void OnFontChanged()
        {
            if (FontChanged != null) FontChanged(this, EventArgs.Empty);
        }

        private void OnRotationChanged()
        {
            if (RotationChanged != null) RotationChanged(this, EventArgs.Empty);
        }

        private void OnInvertingChanged()
        {
            if (InvertingChanged != null) InvertingChanged(this, EventArgs.Empty);
        }

        private void OnSmoothingChanged()
        {
            if (SmoothingChanged != null) SmoothingChanged(this, EventArgs.Empty);
        }

        private void OnCharacterCodeChanged()
        {
            if (CharacterCodeChanged != null) CharacterCodeChanged(this, EventArgs.Empty);
        }

        private void OnCharSetChanged()
        {
            if (CharSetChanged != null) CharSetChanged(this, EventArgs.Empty);
        }

        #endregion
        #region === Properties ===

        /// <summary>
        /// Nothing in this class reads or fills these arrays. Assigning one raises no event, and
        /// the property keeps the caller's reference.
        /// </summary>
        public byte[] CharSizeCommand { get; set; }
        public byte[] FontCommand { get; set; }
        public byte[] AlignTypeCommand { get; set; }
        public byte[] SmoothingCommand { get; set; }
        public byte[] InvertingCommand { get; set; }
        public byte[] RotationCommand { get; set; }
        public byte[] CharSpacingCommand { get; set; }
        public byte[] UnderlineCommand { get; set; }
        public byte[] ItalicCommand { get; set; }
        public byte[] BoldCommand { get; set; }
        public byte[] CharacterCodeCommand { get; set; }
        public byte[] CharSetCommand { get; set; }
        /// <summary>
        /// These flags have no events, so changing them notifies nobody.
        /// </summary>
        public bool QrCode { get; set; }
        public bool Barcode { get; set; }
        public bool BarcodeTypeC { get; set; }

        private int _charSize;
        /// <summary>
        /// GetFont uses this as the point size. The setter does no check, but System.Drawing.Font
        /// throws ArgumentException for a size of zero or less.
        /// </summary>
        public int CharSize
        {
            get => _charSize;
            set
            {
                // The event is raised after the store, so handlers already see the new value.
                _charSize = value;
                OnCharSizeChanged();
            }
        }

        private bool _bold;
        public bool Bold
        {
            get => _bold;
            set
            {
                _bold = value;
                OnBoldChanged();
            }
        }

        private bool _italic;
        public bool Italic
        {
            get => _italic;
            set
            {
                _italic = value;
                OnItalicChanged();
            }
        }

        private bool _underline;
        public bool Underline
        {
            get => _underline;
            set
            {
                _underline = value;
                OnUnderlineChanged();
            }
        }

        private int _charSpacing;
        public int CharSpacing
        {
            get => _charSpacing;
            set
            {
                _charSpacing = value;
                OnCharSpacingChanged();
            }
        }

        private Interfaces.Printers.Enum.AlignType _alignType;
        public Interfaces.Printers.Enum.AlignType AlignType
        {
            get => _alignType;
            set
            {
                _alignType = value;
                OnAlignTypeChanged();
            }
        }

        private int _font;
        /// <summary>
        /// This int is unrelated to System.Drawing.Font; GetFont ignores it, as it does
        /// CharSpacing, Rotation, Inverting and Smoothing.
        /// </summary>
        public int Font
        {
            get => _font;
            set
            {
                _font = value;
                OnFontChanged();
            }
        }

        private bool _rotation;
        public bool Rotation
        {
            get => _rotation;
            set
            {
                _rotation = value;
                OnRotationChanged();
            }
        }

        private bool _inverting;
        public bool Inverting
        {
            get => _inverting;
            set
            {
                _inverting = value;
                OnInvertingChanged();
            }
        }

        private bool _smoothing;
        public bool Smoothing
        {
            get => _smoothing;
            set
            {
                _smoothing = value;
                OnSmoothingChanged();
            }
        }

        private byte _characterCode;
        public byte CharacterCode
        {
            get => _characterCode;
            set
            {
                _characterCode = value;
                OnCharacterCodeChanged();
            }
        }

        /// <summary>
        /// The setter keeps the caller's array, so later edits to its elements raise no event.
        /// </summary>
        private byte[] _charSet;
        public byte[] CharSet
        {
            get => _charSet;
            set
            {
                _charSet = value;
                OnCharSetChanged();
            }
        }

        #endregion
        #region === Constructor ===

        /// <summary>
        /// The assignments go through the setters, so the events are raised, but no handler can be
        /// subscribed yet and none run. CharacterCode, CharSet and the command arrays are not set
        /// here and stay zero or null.
        /// </summary>
        public FontSettings()
        {
            CharSize = 16;
            Barcode = false;
            Bold = false;
            Italic = false;
            Underline = false;
            CharSpacing = 0;
            AlignType = Printers.Enum.AlignType.AlignTypeLeft;
            Font = 0;
            Rotation = false;
            Inverting = false;
            Smoothing = false;
        }

        #endregion
        #region === Methods ===

        /// <summary>
        /// Builds an Arial font of CharSize points and applies only one style, by priority Bold,
        /// then Underline, then Italic. For example, with Bold and Italic both true the result is
        /// bold only. The returned Font is a new object that the caller owns and disposes. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public static Font GetFont(FontSettings fontSettings)
        {
            Font fontTmp = new Font("Arial", fontSettings.CharSize, GraphicsUnit.Point);
            Font fontBase = fontTmp;
            if (fontSettings.Bold)
            {
                // Font(Font, FontStyle) uses the first font as a prototype and replaces its style
                // rather than adding to it.
                fontTmp = new Font(fontTmp, FontStyle.Bold);
            }
            else if (fontSettings.Underline)
            {
                fontTmp = new Font(fontTmp, FontStyle.Underline);
            }
            else if (fontSettings.Italic)
            {
                fontTmp = new Font(fontTmp, FontStyle.Italic);
            }
            else
            {
                fontTmp = new Font(fontTmp, FontStyle.Regular);
            }
            fontBase.Dispose();
            return fontTmp;
        }

        public static StringFormat GetStringFormat(FontSettings fontSettings)
        {
            StringFormat format = new StringFormat();
            // Word trimming cuts text that overflows the layout area at a word boundary.
            format.Trimming = StringTrimming.Word;
            // Any value other than the three listed leaves Alignment at the StringFormat default,
            // Near, which is the same as left. The caller owns the returned StringFormat and
            // disposes it.
            switch (fontSettings.AlignType)
            {
                case Interfaces.Printers.Enum.AlignType.AlignTypeCenter: format.Alignment = StringAlignment.Center; break;
                case Interfaces.Printers.Enum.AlignType.AlignTypeRight: format.Alignment = StringAlignment.Far; break;
                case Interfaces.Printers.Enum.AlignType.AlignTypeLeft: format.Alignment = StringAlignment.Near; break;
            }
            return format;
        }

        public void Reset()
        {
        }

        #endregion
    }
}
