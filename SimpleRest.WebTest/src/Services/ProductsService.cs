/*
 * Serves an in-memory product catalogue over REST: list with optional paging, fetch one product or
 * its price or content sub-resources, delete, and create. Every operation works on one static list
 * seeded with eight mock products and locks that list while reading or changing it. Deletes and
 * creates therefore show up in later requests on any instance. The constructor registers mapping
 * handlers, and the description attributes document each operation, parameter and status code.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleRest.Core;
using SimpleRest.Core.Exceptions;
using SimpleRest.WebTest.Entities;
using SimpleRest.WebTest.Handlers;
using SimpleRest.Core.Extensions.OAuth;
using SimpleRest.Core.Extensions.Documentation;
using System.Net;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace SimpleRest.WebTest.Services
{
    /// <summary>
    /// Demo Web Service documentation comments 
    /// </summary>
    [LinkDescription("http://api.localhost.com", "Api documentation home")]
    [StatusCodeDescription(StatusCode=System.Net.HttpStatusCode.NotFound,Description="Product resource not found")]
    [Service("products")]
    [LinkDescription("http://dev.localhost.com", "Developer portal for Api")]
    [GeneralDescription("Provides ability to perform actions against the product model within this domain.")]
    public class ProductsService : ServiceBase
    {

        /// <summary>
        /// Static, so it is shared by every ProductsService instance and keeps changes between
        /// requests; seeded from the strings "0" to "7".
        /// </summary>
        private static List<Product> Items = new List<Product>
                                                 {
                                                     Product.GetMock("0"),
                                                     Product.GetMock("1"),
                                                     Product.GetMock("2"),
                                                     Product.GetMock("3"),
                                                     Product.GetMock("4"),
                                                     Product.GetMock("5"),
                                                     Product.GetMock("6"),
                                                     Product.GetMock("7")
                                                 };

        /// <summary>
        /// A demo service built using the simplerest platform.  This has mock data setup for demonstration
        /// purposes only.
        /// </summary>
        public ProductsService()
        {
            // The string "filter" matches the name of GetAll's filter parameter.
            AddMapping(new FilterMappingHandler("filter"));
            AddMapping(new ComplexTypeTestMappingHandler());
        }



        /// <summary>
        /// Returns all the Product resources
        /// </summary>
        /// <param name="page">defines the page</param>
        /// <param name="pageCount">defines the page count</param>
        /// <param name="filter">Defines a filter object for filtering the returned Product resources.</param>
        [GeneralDescription("Returns all product resources.")]
        [WebGet(UriTemplate = "?page={page}&pageCount={pageCount}")]
        [ProtectedResource(ResourceKey = "GetAllProducts")]
        [ParameterDescription("page", typeof(int), true, "Allows consumer to specify the page in which data is returned.  This is zero based.")]
        [ParameterDescription("pageCount", typeof(int), true, "Allows consumer to specify the page count in which data is returned.  This is zero based.")]
        [ParameterDescription("filter", typeof(string), true, "Specify filter criteria for returned product resource.  ex: ?Format={A, B, C}")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.OK,Description="Returned with the request was successful and product resources were found.")]
        [LinkDescription("http://api.localhost.com/Filtering.htm", "Api documentation on filter.  What it does, examples, and how it works.")]
        public OperationResponse<ProductCollection> GetAll(int? page, int? pageCount, Filter filter, ComplexTypeObject complexType = null)
        {
            // Checked before any paging, so every GetAll call, paged or not, fails with a plain
            // exception when complexType is null.
            if (complexType == null)
                throw new System.Exception("Complex type was not set to instance of an object.");

            // Paging applies only when both values are present, page is at least 0 and pageCount
            // at least 1; for example, page=-1, pageCount=0 or a missing value falls through to
            // the full list below.
            if (page.HasValue && page.Value > -1 && pageCount.HasValue && pageCount.Value > 0)
            {

                // Collects the page separately so the result never holds more than pageCount
                // items.
                var items = new List<Product>();

                // Page is zero based: page 1 with pageCount 3 starts at index 3 and returns items
                // 3 to 5. Computed as a long, so a large page never wraps to a negative index.
                var startIndex = ((long)page.Value*pageCount.Value);

                // The loop stops after pageCount items or at the list's end; page 5 with pageCount
                // 3 on eight items starts at index 15 and returns an empty collection, not an
                // error.
                lock (Items)
                    for (var x = startIndex; x < (startIndex+pageCount.Value); x++)
                    {
                        // The int cast happens only after this check shows x is below Count.
                        if (Items.Count > x)
                            items.Add(Items[(int)x]);
                        else
                            break;
                    }

                return new OperationResponse<ProductCollection>(new ProductCollection(items));

            }

            // Unpaged path: the shared list is passed to ProductCollection while the lock is held.
            lock (Items)
                return new OperationResponse<ProductCollection>(new ProductCollection(Items));
        }


        /// <summary>
        /// This is the documentation for the get.
        /// </summary>
        [GeneralDescription("Returns a single product by specifying the id in the URI")]
        [WebGet(UriTemplate = "{id}")]
        [ParameterDescription("id", typeof(string), false, "The id associated to the product resource in which you wish to return.")]
        [StatusCodeDescription(ErrorCode="100.121", StatusCode=HttpStatusCode.NotFound)]
        public Product Get(string id)
        {
            Product product;
            // Id matching is an exact, case-sensitive string comparison, and the first match wins.
            lock (Items)
                product = Items.FirstOrDefault(d => d.Id == id);

            // Unlike GetPrice and GetContent, a miss here throws WebException carrying the error
            // code "100.121" documented above, instead of returning a 404 response object.
            if (product == null)
                throw new SimpleRest.Core.Exceptions.WebException(HttpStatusCode.NotFound, "100.121");

            return product;
        }

        /// <summary>
        /// This is the documentaiton for the Get Price operation.
        /// </summary>
        [GeneralDescription("Returns only the price sub-resource for the product resource associated to the id parameter in the URI")]
        [WebGet(UriTemplate = "{id}/Price")]
        [ParameterDescription("id", typeof(string), false, "The id associated to the product resource in which you wish to return.")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.OK, Description= "Status code returned when the price was found.")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.NotFound, Description="Status code returned when the product resource for the associated URI was not found.")]
        public OperationResponse<Price> GetPrice(string id)
        {
            Product product;
            lock (Items)
                product = Items.FirstOrDefault(d => d.Id == id);

            // A missing product and a product with no price both yield 404, so the status alone
            // does not tell the two apart.
            if (product == null)
                return new OperationResponse<Entities.Price>(System.Net.HttpStatusCode.NotFound);

            var price = product.Price;

            if (price == null)
                return new OperationResponse<Entities.Price>(System.Net.HttpStatusCode.NotFound);

            return new OperationResponse<Entities.Price>(price);

        }

        [StatusCodeDescription(StatusCode=HttpStatusCode.OK, Description= "Status code returned when the price was found.")]
        [ParameterDescription("id", typeof(string), false, "The id associated to the product resource in which you wish to return.")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.NotFound, Description= "Status code returned when the product resource for the associated URI was not found.")]
        [WebGet(UriTemplate = "{id}/Content")]
        [GeneralDescription("Returns the content sub-resource for the associated product resource specified by the URI.")]
        public OperationResponse<Entities.Content> GetContent(string id)
        {
            Product product;
            lock (Items)
                product = Items.FirstOrDefault(d => d.Id == id);

            // Same two-way 404 as GetPrice: an unknown id, or a product with no content.
            if (product == null)
                return new OperationResponse<Entities.Content>(System.Net.HttpStatusCode.NotFound);

            var content = product.Content;

            if (content == null)
                return new OperationResponse<Entities.Content>(System.Net.HttpStatusCode.NotFound);

            return new OperationResponse<Entities.Content>(content);

        }


        [StatusCodeDescription(StatusCode=HttpStatusCode.OK, Description= "Status code returned when the price was found.")]
        [WebDelete(UriTemplate = "{id}")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.NotFound, Description= "Status code returned when the product resource for the associated URI was not found.")]
        [GeneralDescription("Deletes the product resource associated to the ID supplied in the URI")]
        [ParameterDescription("id", typeof(string), false, "The id associated to the product resource in which you wish to return.")]
        public OperationResponse Delete(string id)
        {
            // Find and remove share one lock, so two concurrent deletes of the same id give one OK
            // and one 404.
            lock (Items)
            {
                var match = Items.FirstOrDefault(d => d.Id == id);

                if (match == null)
                    return new OperationResponse(System.Net.HttpStatusCode.NotFound);

                Items.Remove(match);
            }

            // Reached only after the product has been removed.
            return new OperationResponse(System.Net.HttpStatusCode.OK);
        }

        [GeneralDescription("Creates a product resource using input parameters set in the http body.")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.OK, Description= "Status code returned when the price was found.")]
        [WebPost(UriTemplate = "")]
        [StatusCodeDescription(StatusCode=HttpStatusCode.NotFound, Description= "Status code returned when the product resource for the associated URI was not found.")]
        public OperationResponse<string> Create([HttpBody] Product item)
        {
            // A null item adds nothing and answers 204 NoContent.
            if (item == null)
                return new OperationResponse<string>(System.Net.HttpStatusCode.NoContent);

            // Any Id the client sent is overwritten, so the caller cannot choose the new product's
            // id.
            item.Id = System.Guid.NewGuid().ToString();

            lock (Items)
                Items.Add(item);

            // Returns the generated id with 201 Created; Get, GetPrice, GetContent and Delete take
            // this value in their URIs.
            return new OperationResponse<string>(item.Id, HttpStatusCode.Created);
        }




        /// <summary>
        /// Post
        /// </summary>
        /// <param name="something">Thing</param>
        [WebPost(UriTemplate = "{something}")]
        public OperationResponse Create2(string something)
        {
            // Ignores the path value and answers 204 NoContent without touching the list.
            return new OperationResponse(System.Net.HttpStatusCode.NoContent);
        }


        /// <summary>
        /// This hook and the two below only forward to the ServiceBase implementation, so behaviour
        /// is the same as without the overrides.
        /// </summary>
        public override void OperationExecutionException(Operation targetOperation, System.Exception ex)
        {
            base.OperationExecutionException(targetOperation, ex);
        }

        public override void OperationPostExecution(Operation targetOperation, object value)
        {
            base.OperationPostExecution(targetOperation, value);
        }

        public override void OperationPreExecution(Operation targetOperation)
        {
            base.OperationPreExecution(targetOperation);
        }



    }
}
