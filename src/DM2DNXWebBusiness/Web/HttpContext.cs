/*
 * Lets static code reach the current request. Configure must store an accessor first; reading
 * Current before that throws NullReferenceException.
 */
using Microsoft.AspNetCore.Http;

namespace DM2DNXWebBusiness.Web
{
    public static class HttpContext
    {
        private static IHttpContextAccessor _contextAccessor;
        public static Microsoft.AspNetCore.Http.HttpContext Current => _contextAccessor.HttpContext;
        public static void Configure(IHttpContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
        }
    }
}
