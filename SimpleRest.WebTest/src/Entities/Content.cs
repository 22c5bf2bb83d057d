/*
 * Holds long and short description text plus image URI strings, used as a product's main and
 * additional content.
 */
using System.Collections.Generic;
namespace SimpleRest.WebTest.Entities
{
    public class Content
    {
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public List<string> ImageUris { get; set; }
    }
}
