// The header and footer clocks: the element(s) show the kiosk's local date and time, refreshed
// every second until stopped.
(() => {
    const timers = {};
    const two = n => String(n).padStart(2, '0');
    const time = d => `${two(d.getHours())}:${two(d.getMinutes())}`;
    const date = d => `${two(d.getDate())}.${two(d.getMonth() + 1)}.${d.getFullYear()}`;

    function start(key, tick) {
        stop(key);
        tick();
        timers[key] = setInterval(tick, 1000);
    }

    function stop(key) {
        if (timers[key]) {
            clearInterval(timers[key]);
            delete timers[key];
        }
    }

    function set(id, text) {
        const el = document.getElementById(id);
        if (el) el.textContent = text;
    }

    window.startFooterClock = id => start(id, () => set(id, time(new Date())));
    window.stopFooterClock = id => stop(id);
    window.startHeaderClock = (dateId, timeId) => start(timeId, () => {
        const now = new Date();
        set(dateId, date(now));
        set(timeId, time(now));
    });
    window.stopHeaderClock = timeId => stop(timeId);
})();
