// The ad player's video element.
window.videoHelper = {
    play: v => v && v.play().catch(() => { }),
    pause: v => v && v.pause(),
    restart: v => { if (v) { v.currentTime = 0; v.play().catch(() => { }); } },
    load: v => v && v.load()
};
