// The host pages load blazor.server.js with autostart off; this starts the interactive circuit.
Blazor.start();
