/*
 * Serves review resources from an in-memory list that starts with twenty mocks and, being static,
 * is shared by every request to this service. Each operation locks that list while it reads or
 * changes it, so listing, lookup, creation, deletion and update never touch it at the same moment.
 * Reviews are matched by string id. Create assigns a new GUID id, and Update keeps the id from the
 * URI, so a review's id does not change once it is stored. Results go back as OperationResponse
 * values carrying either the data or a status code such as NotFound or Created.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleRest.Core;
using SimpleRest.WebTest.Entities;
using SimpleRest.Core.Extensions.Documentation;
using System.Net;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace SimpleRest.WebTest.Services
{
    /// <summary>
    /// These attributes describe the service as a whole for documentation: a generic OK status, an
    /// external link and a summary, while Service gives the service the name "reviews".
    /// </summary>
    [StatusCodeDescription(StatusCode = HttpStatusCode.OK , Description="Indicates that a request was processed successfully.")]
    [LinkDescription("https://blog.apigee.com/detail/restful_api_design", Description="Apigee.com.  Teach a dog to rest!")]
    [Service("reviews",1)]
    [GeneralDescription("Demo service used to interact with review resource objects.")]
    public class ReviewsService : ServiceBase
    {


        /// <summary>
        /// Static and shared across requests, like the product list.
        /// </summary>
        private static List<Review> Items = new List<Review>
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

        /// <summary>
        /// Every ParameterDescription here names a placeholder in the UriTemplate below, so the
        /// documented parameters line up with the query string keys such as entity_id and user_id.
        /// </summary>
        [ParameterDescription("entityId", typeof(string), true, Description="Additional id information related to the entity you are targeting.")]
        [GeneralDescription("Return a list of review resources.")]
        [ParameterDescription("min", typeof(uint), true, Description="Indicates a minimum number of resources to return.")]
        [ParameterDescription("max", typeof(uint), true, Description="Indicates a maximum number of resources to return.")]
        [WebGet(UriTemplate="?entity_id={entityId}&min={min}&max={max}&user_id={userId}&sort={sort}&startdt={startDt}&enddt={endDt}")]
        [ParameterDescription("userId", typeof(string), true, Description="The user id in which all resources returned should be associated to.")]
        [ParameterDescription("startDt", typeof(System.DateTime), true, Description="The time in which all resources returned should be greater than or equal to.")]
        [ParameterDescription("endDt", typeof(System.DateTime), true, Description="The time in which all resources returned should be less than or equal to.")]
        [StatusCodeDescription(StatusCode = HttpStatusCode.OK, Description="Successfully returned list of review resources.")]
        public OperationResponse<List<Review>> GetAll(string entityId, int min, int max, string userId, string sort, System.DateTime startDt, System.DateTime endDt)
        {

            // The filter and range parameters are accepted but not applied; a copy of the full list
            // is always returned.
            lock (ReviewsService.Items)
                return new OperationResponse<List<Review>>(new List<Review>(ReviewsService.Items));
        }


        [StatusCodeDescription(StatusCode = HttpStatusCode.OK, Description="Request was successful and a resource should be returned.")]
        [StatusCodeDescription(StatusCode = HttpStatusCode.NotFound, Description="The requested resource was not found or does not exist.")]
        [ParameterDescription("id", typeof(string), false, Description="The review resource id in which you wish to return.")]
        [WebGet(UriTemplate="{id}")]
        [GeneralDescription("Return a review resource associated to the id indicated in the URI")]
        public OperationResponse<Review> Get(string id)
        {
            // Ids are text, as Delete and Update take them, so GUID ids from Create are found too.
            Review review;
            // The lock covers only the lookup; the NotFound check and the response are built after
            // it is released.
            lock (ReviewsService.Items)
                review = ReviewsService.Items.FirstOrDefault(d => d.Id == id);

            // An unknown id gives NotFound with no body rather than throwing. A null id also ends
            // here, since every stored review has a non-null id from GetMock, Create or Update.
            if (review == null)
                return new OperationResponse<Review>(HttpStatusCode.NotFound);

            // A found review is wrapped as the response data, and the status is left to the
            // OperationResponse default.
            return new OperationResponse<Review>(review);
        }

        /// <summary>
        /// The review is bound from the request body through HttpBody, and the empty template makes
        /// this a POST to the service root.
        /// </summary>
        [GeneralDescription("Create a review resource object using parameters specified in the http content body.  Returns the id upon successful creation.")]
        [WebPost(UriTemplate="")]
        [StatusCodeDescription(StatusCode = HttpStatusCode.Created, Description="Resource was created successfully and you should expect an id in the response body.")]
        public OperationResponse<string> Create([HttpBody] Review review)
        {
            // Any client-sent id is replaced with a new GUID, which Get, Delete and Update can match
            // because they take string ids.
            review.Id = System.Guid.NewGuid().ToString();
            //Create fake id

            lock (ReviewsService.Items)
                ReviewsService.Items.Add(review);

            // The caller gets the new id with Created and can use it at once with Get, Delete or
            // Update.
            return new OperationResponse<string>(review.Id, HttpStatusCode.Created);
        }


        [ParameterDescription("id", typeof(string), false, Description="Indicates which review resource you would like to delete.")]
        [GeneralDescription("Delete a review resource associated to the ID specified in the URI.")]
        [WebDelete(UriTemplate="{id}")]
        [StatusCodeDescription(StatusCode = HttpStatusCode.OK, Description="Successfuly deleted.")]
        public OperationResponse Delete(string id)
        {
            // One lock spans the find and the remove. Two deletes of the same id therefore cannot
            // both succeed: the second finds no match and gets NotFound.
            lock (ReviewsService.Items)
            {
                var item = ReviewsService.Items.FirstOrDefault(d => d.Id == id);

                // With no match the list is left unchanged.
                if (item == null)
                    return new OperationResponse(HttpStatusCode.NotFound);

                ReviewsService.Items.Remove(item);
            }

            // Only the status is sent back, and it is built after the lock is released.
            return new OperationResponse(HttpStatusCode.OK);
        }


        /// <summary>
        /// The id comes from the URI and the replacement review from the body, so the id in the URI
        /// decides which review is replaced.
        /// </summary>
        [ParameterDescription("id", typeof(string), false, Description="The id for the associated review that you wish to update.")]
        [StatusCodeDescription(StatusCode = HttpStatusCode.OK, Description="Indicates that the update was successful.")]
        [StatusCodeDescription(StatusCode = HttpStatusCode.NotFound, Description="Indicates that the review you are attempting to update does not exist")]
        [WebPut(UriTemplate="{id}")]
        [GeneralDescription("Update review associated to id specified in the URI.")]
        public OperationResponse Update([HttpBody] Review review, string id)
        {
            // The lookup, the id stamping and the replacement share one lock. No other request can
            // see the list between the remove and the add, when the review would briefly be
            // missing.
            lock (ReviewsService.Items)
            {
                var item = ReviewsService.Items.FirstOrDefault(d => d.Id == id);

                // An unknown id gives NotFound, and the body is not stored, so Update never
                // creates a review.
                if (item == null)
                    return new OperationResponse(HttpStatusCode.NotFound);

                // The URI id wins over any id in the body, so an update never changes a review's id.
                review.Id = id;

                // Replaces by remove then add, so the updated review moves to the end of the list.
                ReviewsService.Items.Remove(item);

                // For example, updating id "3" in the initial list of twenty leaves the other
                // nineteen at indices 0 to 18 and puts the updated review at index 19. GetAll then
                // lists it last.
                ReviewsService.Items.Add(review);
            }

            // As with Delete, only the status is returned, not the updated review.
            return new OperationResponse(HttpStatusCode.OK);

        }
    }
}
