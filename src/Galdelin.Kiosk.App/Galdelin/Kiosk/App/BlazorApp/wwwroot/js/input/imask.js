// A small input-mask engine for the masked text inputs: a pattern mask where '0' takes a digit,
// 'a' a letter, '*' any character, and a block character takes what its block's regular
// expression accepts; other characters are fixed. A regular-expression mask (isRegex) keeps a
// value only while the whole value matches it.
window.KioskMask = class {
    constructor(el, config, blocks) {
        this.el = el;
        this.mask = config.mask || '';
        this.isRegex = !!config.isRegex;
        this.placeholder = config.placeholderChar || '_';
        this.lazy = config.lazy !== false;
        this.blocks = blocks || {};
        this.raw = '';
        el.addEventListener('input', () => this.setTyped(this.unmask(el.value)));
    }
    isSlot(m) {
        return !!this.blocks[m] || m === '0' || m === 'a' || m === '*';
    }
    accepts(m, ch) {
        if (this.blocks[m]) return new RegExp('^' + this.blocks[m].mask + '$').test(ch);
        if (m === '0') return /\d/.test(ch);
        if (m === 'a') return /\p{L}/u.test(ch);
        return true;
    }
    unmask(text) {
        if (this.isRegex) return text;
        let raw = '';
        for (let i = 0; i < text.length; i++) {
            const m = this.mask[i];
            if (m !== undefined && !this.isSlot(m)) continue;
            if (text[i] !== this.placeholder) raw += text[i];
        }
        return raw;
    }
    setTyped(value) {
        value = value || '';
        if (this.isRegex) {
            if (value === '' || new RegExp(this.mask).test(value)) this.raw = value;
            this.el.value = this.raw;
            return;
        }
        let out = '', raw = '', j = 0;
        for (const m of this.mask) {
            if (!this.isSlot(m)) {
                if (j < value.length || !this.lazy) out += m;
                continue;
            }
            while (j < value.length && !this.accepts(m, value[j])) j++;
            if (j < value.length) { out += value[j]; raw += value[j]; j++; }
            else if (!this.lazy) out += this.placeholder;
            else break;
        }
        this.raw = raw;
        this.el.value = out;
    }
};
