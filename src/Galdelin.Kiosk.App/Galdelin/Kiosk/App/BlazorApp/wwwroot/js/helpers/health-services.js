// The frontend watchdog's heartbeat: once registered, the window reports itself under its key
// (FrontendHeartbeat) at once and then twice in each check interval, while its script runs.
window.registerWatchdogInstance = (dotNetRef, windowKey, intervalMs) => {
    window.__watchdogTimers = window.__watchdogTimers || {};
    clearInterval(window.__watchdogTimers[windowKey]);
    const beat = () => dotNetRef.invokeMethodAsync('FrontendHeartbeat', windowKey).catch(() => { });
    beat();
    window.__watchdogTimers[windowKey] = setInterval(beat, Math.max(1000, intervalMs / 2));
};
