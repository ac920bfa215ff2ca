using Microsoft.AspNetCore.Components.Web;
