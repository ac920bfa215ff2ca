// Tells the page's component (its OnUnloaded) that the browser page is going away.
window.unloadHandler = (() => {
    let ref = null;
    const onUnload = () => { if (ref) ref.invokeMethodAsync('OnUnloaded').catch(() => { }); };
    return {
        initialize(dotNetRef) {
            ref = dotNetRef;
            window.addEventListener('beforeunload', onUnload);
        },
        stop() {
            window.removeEventListener('beforeunload', onUnload);
            ref = null;
        }
    };
})();
