// blazorInputMask: the masked text input's calls, over the KioskMask engine (imask.js).
window.blazorInputMask = {
    init(el, configJson, blocksJson) {
        if (!el) return;
        const blocks = blocksJson ? JSON.parse(blocksJson) : {};
        el._kioskMask = new KioskMask(el, JSON.parse(configJson || '{}'), blocks);
    },
    setTypedValue(el, value) {
        if (el && el._kioskMask) el._kioskMask.setTyped(value);
    },
    getRawValue(el) {
        return el && el._kioskMask ? el._kioskMask.raw : (el ? el.value : '');
    }
};
