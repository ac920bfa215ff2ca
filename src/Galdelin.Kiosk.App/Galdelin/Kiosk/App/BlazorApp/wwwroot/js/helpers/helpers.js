// Scrolling and text fitting the screens ask for through JS interop.
window.scrollToBottom = el => { if (el) el.scrollTop = el.scrollHeight; };
window.scrollToTop = el => { if (el) el.scrollTop = 0; };
window.scrollToEndByRef = el => { if (el) el.scrollLeft = el.scrollWidth; };
window.scrollToPage = (el, offset) => { if (el) el.scrollTo({ top: offset, behavior: 'smooth' }); };
window.getScrollHeight = el => el ? el.scrollHeight : 0;

// Shrinks the text's font size from max towards min until the text fits its container.
window.autoFitText = (container, text, minFontSize, maxFontSize, lineHeight) => {
    if (!container || !text) return;
    let size = maxFontSize;
    text.style.lineHeight = lineHeight ? String(lineHeight) : '';
    text.style.fontSize = size + 'px';
    while (size > minFontSize &&
           (text.scrollHeight > container.clientHeight || text.scrollWidth > container.clientWidth)) {
        size--;
        text.style.fontSize = size + 'px';
    }
};
