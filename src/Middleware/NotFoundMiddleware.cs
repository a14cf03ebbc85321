/*
 * Lets the rest of the pipeline run first, then turns any 404 response into a redirect to
 * /index.html, so unknown paths land on the front page.
 */
using Microsoft.AspNetCore.Http;

namespace MiroNex.Middleware
{
    internal class NotFoundMiddleware
    {
        private readonly RequestDelegate _next;

        public NotFoundMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            await _next(context);

            if (context.Response.StatusCode == 404)
            {
                context.Response.Redirect("/index.html");
            }
        }
    }
}
