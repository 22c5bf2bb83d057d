/*
 * Exposes a "products" service whose single GET endpoint echoes back the id taken from the request
 * path.
 */
using System;
using SimpleRest.Core;


namespace SimpleRest.WebTest.Services
{
    [SimpleRest.Core.Extensions.Documentation.StatusCodeDescriptionAttribute(Description="some description")]

    [SimpleRest.Core.Service("products")]
    public class Products2Services
    {
        [WebGet(UriTemplate = "{id}/somethinghahahaha")]
        public string getsomething(string id){
            // Returns the captured segment unchanged, without lookup or validation.
            return id;
        }
    }
}
