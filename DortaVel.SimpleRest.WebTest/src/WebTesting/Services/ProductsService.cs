/*
 * Serves products from one static in-memory list, shared by every instance and request and locked
 * around each read and write. GetAll returns either a page or the whole list. Get, GetPrice and
 * GetContent look up a product by Id, Delete removes one, and Create stores a new one under a
 * server-made GUID. The constructor registers a FilterMappingHandler whose default output name
 * "filter" matches GetAll's filter parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DortaVel.SimpleRest.Core;
using DortaVel.SimpleRest.Core.Routing.Attributes;
using DortaVel.SimpleRest.WebTest.Entities;
using DortaVel.SimpleRest.Core.Routing;
using System.Net;
using DortaVel.SimpleRest.WebTest.Handlers;

namespace DortaVel.SimpleRest.WebTest.WebTesting.Services
{
    [ServiceAttribute("products")]
    public class ProductsService : ServiceExtension
    {
        /// <summary>
        /// Static, so these eight mock products and any later changes live for the whole process;
        /// the list object itself is the lock used by every method.
        /// </summary>
        private static List<Product> Items = new List<Product>()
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

        public ProductsService()
        {
            this.AddMapping(new FilterMappingHandler());
        }

        [WebGet(UriTemplate = "?page={page}&pageCount={pageCount}")]
        public OperationResponse<ProductCollection> GetAll(int? page, int? pageCount, Filter filter)
        {
            // Paging needs both values, with page at least 0 and pageCount at least 1; otherwise
            // the whole list is returned.
            if (page != null && page > -1 &&
                pageCount != null && pageCount > 0)
            {
                // Example: page 1 with pageCount 3 skips 3 and returns items 3 to 5. Computed as a
                // long, so a large page never wraps to a negative index.
                var skipCount = (long?)page * pageCount;
                var p = new List<Product>();
                // Example with 8 items, page 2 and pageCount 3: skip is 6, i takes 6 and 7 and
                // adds both, then 8 reaches the end and breaks, giving 2 items. A page past the
                // end gives an empty collection.
                lock (Items)
                    for (long i = skipCount.Value; i < skipCount.Value + pageCount.Value; i++)
                    {
                        // The lock covers the whole loop, so a concurrent Delete or Create cannot
                        // shift indexes between this check and the read.
                        if (Items.Count > i)
                            p.Add(Items[(int)i]);
                        else
                            break;
                    }
                return new OperationResponse<ProductCollection>(new ProductCollection(p));
            }
            lock (Items)
                return new OperationResponse<ProductCollection>(new ProductCollection(Items));
        }

        [WebGet(UriTemplate = "{id}")]
        public Product Get(string id)
        {
            Product o;
            lock (Items)
                o = Items.FirstOrDefault(d => d.Id == id);
            // An unknown id yields null here, while GetPrice and GetContent answer 404 through
            // OperationResponse.
            if (o == null)
                return null;
            return o;
        }

        [WebGet(UriTemplate = "{id}/Price")]
        public OperationResponse<Price> GetPrice(string id)
        {
            Product o;
            lock (Items)
                o = Items.FirstOrDefault(d => d.Id == id);
            // Both an unknown product and a product without a price give the same 404, so a caller
            // cannot tell them apart.
            if (o == null)
                return new OperationResponse<Price>(HttpStatusCode.NotFound);

            var p = o.Price;

            if (p == null)
                return new OperationResponse<Price>(HttpStatusCode.NotFound);
            return new OperationResponse<Price>(p);
        }

        [WebGet(UriTemplate = "{id}/Content")]
        public OperationResponse<Content> GetContent(string id)
        {
            Product o;
            lock (Items)
                o = Items.FirstOrDefault(d => d.Id == id);
            if (o == null)
                return new OperationResponse<Content>(HttpStatusCode.NotFound);

            var p = o.Content;

            // As in GetPrice, a missing Content and a missing product both return 404.
            if (p == null)
                return new OperationResponse<Content>(HttpStatusCode.NotFound);
            return new OperationResponse<Content>(p);
        }

        [WebDelete(UriTemplate = "{id}")]
        public OperationResponse Delete(string id)
        {
            lock (Items)
            {
                // The lookup and the removal share one lock, so no other request can remove or add
                // between finding the item and removing it.
                var o = Items.FirstOrDefault(d => d.Id == id);
                if (o == null)
                    return new OperationResponse(HttpStatusCode.NotFound);
                else 
                {
                    Items.Remove(o);
                    return new OperationResponse(HttpStatusCode.OK);
                }
            }
        }

        [WebPost(UriTemplate = "")]
        public OperationResponse<string> Create([HttpBody] Product item)
        {
            // A null body gets 204 and nothing is stored.
            if (item == null)
                return new OperationResponse<string>(HttpStatusCode.NoContent);

            // Any Id sent by the client is replaced; the new GUID is returned with 201 Created.
            item.Id = Guid.NewGuid().ToString();
            lock (Items)
                Items.Add(item);
            return new OperationResponse<string>(item.Id, HttpStatusCode.Created);
        }

        /// <summary>
        /// These three hooks only call their base versions.
        /// </summary>
        public override void OperationExecutionException(Operation targetOperation, Exception ex)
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
