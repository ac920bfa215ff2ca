// maskedEditable: a contenteditable element shown through a mask; each mask character equal to the
// placeholder takes the next typed character, the others are shown as they are.
window.maskedEditable = {
    init(el, mask, placeholderChar) {
        if (!el) return;
        el._mask = mask || '';
        el._placeholder = placeholderChar || '_';
        el._raw = '';
        el.setAttribute('contenteditable', 'true');
    },
    setValue(el, value) {
        if (!el) return;
        el._raw = value || '';
        const mask = el._mask || '';
        if (!mask) { el.textContent = el._raw; return; }
        let i = 0, text = '';
        for (const ch of mask) {
            if (ch === el._placeholder) text += i < el._raw.length ? el._raw[i++] : ch;
            else text += ch;
        }
        el.textContent = text;
    },
    getRaw(el) {
        if (!el) return '';
        const mask = el._mask || '';
        const text = el.textContent || '';
        if (!mask) return text;
        let raw = '';
        for (let i = 0; i < mask.length && i < text.length; i++)
            if (mask[i] === el._placeholder && text[i] !== el._placeholder) raw += text[i];
        return raw;
    }
};
