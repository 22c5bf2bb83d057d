/*
 * Serves reviews from one static in-memory list of twenty mocks, shared by every instance and
 * request and locked around each access. GetAll returns a copy of the whole list. Get, Delete and
 * Update look up by Id and answer 404 when nothing matches. Create and Update take the review from
 * the request body, and the stored Id always comes from the server: a new GUID on create, the
 * route id on update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DortaVel.SimpleRest.Core;
using DortaVel.SimpleRest.Core.Routing.Attributes;
using DortaVel.SimpleRest.WebTest.Entities;
using DortaVel.SimpleRest.Core.Routing;
using DortaVel.SimpleRest.Core.Logging;
using DortaVel.SimpleRest.Core.Extensions;
using System.Net;

namespace DortaVel.SimpleRest.WebTest.WebTesting.Services
{
    [ServiceAttribute("reviews", 1)]
    public class ReviewsService : ServiceExtension
    {
        /// <summary>
        /// Static, so all requests see and change the same list; the list itself is the lock
        /// object.
        /// </summary>
        private static List<Review> Items = new List<Review>()
        {
            Review.GetMock("0"),
            Review.GetMock("1"),
            Review.GetMock("2"),
            Review.GetMock("3"),
            Review.GetMock("4"),
            Review.GetMock("5"),
            Review.GetMock("6"),
            Review.GetMock("7"),
            Review.GetMock("8"),
            Review.GetMock("9"),
            Review.GetMock("10"),
            Review.GetMock("11"),
            Review.GetMock("12"),
            Review.GetMock("13"),
            Review.GetMock("14"),
            Review.GetMock("15"),
            Review.GetMock("16"),
            Review.GetMock("17"),
            Review.GetMock("18"),
            Review.GetMock("19")
        };

        

        [WebGet(UriTemplate = "?entity_id={entityId}&min={min}&max={max}&user_id={userId}&sort={sort}&startdt={startDt}&enddt={endDt}")]
        public OperationResponse<List<Review>> GetAll(string entityId, int min, int max, string userId, string sort, DateTime startDt, DateTime endDt)
        {
            // The copy is made inside the lock, so the caller gets a snapshot that later Create,
            // Delete or Update calls do not change.
            lock (Items)
                return new OperationResponse<List<Review>>(new List<Review>(Items));
        }

        [WebGet(UriTemplate = "{id}")]
        public OperationResponse<Review> Get(string id)
        {
            Review o;
            lock (Items)
                o = Items.FirstOrDefault(d => d.Id == id);
            if (o == null)
                return new OperationResponse<Review>(HttpStatusCode.NotFound);
            return new OperationResponse<Review>(o);
        }

        [WebPost(UriTemplate = "")]
        public OperationResponse<string> Create([HttpBody] Review review)
        {
            // Any client-supplied Id is overwritten with a new GUID, which is sent back with 201
            // Created.
            review.Id = Guid.NewGuid().ToString();
            lock (Items)
                Items.Add(review);
            return new OperationResponse<string>(review.Id, HttpStatusCode.Created);
        }

        [WebDelete(UriTemplate = "{id}")]
        public OperationResponse Delete(string id)
        {
            lock (Items)
            {
                var o = Items.FirstOrDefault(d => d.Id == id);
                // A missing id gives 404, as in Get and Update.
                if (o == null)            
                    return new OperationResponse(HttpStatusCode.NotFound);
                else 
                {
                    Items.Remove(o);
                    return new OperationResponse(HttpStatusCode.OK);
                }
            }
        }

        [WebPut(UriTemplate = "{id}")]
        public OperationResponse Update([HttpBody] Review review, string id)
        {
            lock (Items)
            {
                // Lookup, removal and insertion all happen under one lock, so the replacement
                // looks atomic to other requests.
                var o = Items.FirstOrDefault(d => d.Id == id);
                if (o == null)
                    return new OperationResponse(HttpStatusCode.NotFound);
                else
                {
                    // The route id is forced onto the body object so the stored review keeps the
                    // same Id, whatever the body carried.
                    review.Id = id;
                    // Replacement removes the old object and appends the new one, so an updated
                    // review moves to the end: updating the fourth of twenty puts it last in
                    // GetAll.
                    Items.Remove(o);
                    Items.Add(review);
                    return new OperationResponse(HttpStatusCode.OK);
                }
            }
        }
    }
}
