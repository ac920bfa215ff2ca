// Full page loads the router listener asks for (addresses outside the Blazor app).
window.routerInterop = {
    redirectTo: url => { window.location.href = url; }
};
