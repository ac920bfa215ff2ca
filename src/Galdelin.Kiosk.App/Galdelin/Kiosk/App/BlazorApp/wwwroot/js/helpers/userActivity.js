// Reports the customer's touches and keys to the "are you here" window (its OnUserActivity), at
// most once a second.
window.activityMonitor = (() => {
    let ref = null, last = 0;
    const events = ['pointerdown', 'touchstart', 'keydown', 'mousedown'];
    const onActivity = () => {
        const now = Date.now();
        if (!ref || now - last < 1000) return;
        last = now;
        ref.invokeMethodAsync('OnUserActivity').catch(() => { });
    };
    return {
        initialize(dotNetRef) {
            ref = dotNetRef;
            events.forEach(e => document.addEventListener(e, onActivity, true));
        },
        stop() {
            events.forEach(e => document.removeEventListener(e, onActivity, true));
            ref = null;
        }
    };
})();
