using System;
using System.Linq;

namespace SimpleRest.WebTest.Entities
{
    public class Review
    {
        /// <summary>
        /// Shared so reviews generated in quick succession don't share one clock-based seed.
        /// </summary>
        static Random rand = new Random();

        /// <summary>
        /// A null, empty or whitespace id is replaced by a new GUID; every other field is randomly
        /// generated.
        /// </summary>
        public static Review GetMock(string id = null)
        {
            if (String.IsNullOrWhiteSpace(id)) { id = Guid.NewGuid().ToString(); }
            // Next excludes its upper bound, so Rating is 1 to 9 as text, Score lies in [0, 999),
            // e.g. 500 × 0.5 = 250, and IsVisible is true or false with equal odds.
            return new Review
            {
                Id = id,
                Url = "http://www." + Guid.NewGuid().ToString("N") + ".com",
                UserId = Guid.NewGuid().ToString(),
                EntityId = Guid.NewGuid().ToString(),
                ApplicationId = Guid.NewGuid().ToString(),
                ReviewUrl = "https://www." + Guid.NewGuid().ToString("N") + ".net",
                Language = "EN",
                Rating = rand.Next(1, 10).ToString(),
                Title = "My Title - " + Guid.NewGuid().ToString(),
                Body = "My Body - " + Guid.NewGuid().ToString(),
                Score = rand.Next(1, 1000) * rand.NextDouble(),
                IsVisible = Convert.ToBoolean(rand.Next(0, 2))
            };
        }

        /// <summary>
        /// Unique review identifier within the API.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Original review URL (where the review could be read)
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// User id related to the partner review tool.
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// The alternative reference id. This could be product id.
        /// </summary>
        public string EntityId { get; set; }
        /// <summary>
        /// Refeences partner / application id.
        /// </summary>
        public string ApplicationId { get; set; }
        /// <summary>
        /// Reference to link back from where the review was made.
        /// </summary>
        public string ReviewUrl { get; set; }
        /// <summary>
        /// Review language.
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// The rating type.
        /// </summary>
        public string Rating { get; set; }
        /// <summary>
        /// Title of the review.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// The review body text.
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// The review score.
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// should the review be displayed to consumers.
        /// </summary>
        public bool IsVisible { get; set; }
    }
}
