// The skin's loader folder (?gifDir=) picks the spinner's colours: it becomes the body's class.
var gifDir = new URLSearchParams(location.search).get('gifDir');
if (gifDir) { document.body.classList.add(gifDir); }
