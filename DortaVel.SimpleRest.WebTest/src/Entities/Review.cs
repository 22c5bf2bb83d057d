/*
 * Defines the XML shape of a review, with the id as an attribute and every other field as a child
 * element, for XmlSerializer. GetMock returns a sample review whose ids, URLs and text are built
 * from fresh GUIDs and whose rating, score and visibility are random.
 */
using DortaVel.SimpleRest.Core.Extensions;
using System;
using System.Xml.Serialization;

namespace DortaVel.SimpleRest.WebTest.Entities
{
    [XmlRoot("review")]
    public class Review
    {
        private static Random rand = new Random();

        [XmlAttribute("id")]
        public String Id { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        [XmlElement("user-id")]
        public string UserId { get; set; }

        [XmlElement("entity-id")]
        public string EntityId { get; set; }

        [XmlElement("application-id")]
        public string ApplicationId { get; set; }

        [XmlElement("review-url")]
        public string ReviewUrl { get; set; }

        [XmlElement("language")]
        public string Language { get; set; }

        /// <summary>
        /// Held as a string; GetMock writes a number from 1 to 9 as text.
        /// </summary>
        [XmlElement("rating")]
        public string Rating { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("body")]
        public string Body { get; set; }

        [XmlElement("score")]
        public double Score { get; set; }

        [XmlElement("is-visible")]
        public Boolean IsVisible { get; set; }

        public static Review GetMock(string id = null) {
            // A null, empty or whitespace-only id, such as GetMock("  "), is replaced by a new
            // GUID string.
            if (String.IsNullOrWhiteSpace(id)) { id = Guid.NewGuid().ToString(); }
            return new Review()
            {
                Id = id,
                Url = "http://www." + Guid.NewGuid().ToString("N") + ".com",
                UserId = Guid.NewGuid().ToString(),
                EntityId = Guid.NewGuid().ToString(),
                ApplicationId = Guid.NewGuid().ToString(),
                ReviewUrl = "https://www." + Guid.NewGuid().ToString("N") + ".net",
                Language = "EN",
                Rating = rand.Next(1,10).ToString(),
                Title = "My Title - " + Guid.NewGuid().ToString(),
                Body = "My Body - " + Guid.NewGuid().ToString(),
                Score = rand.Next(1, 1000) * rand.NextDouble(),
                IsVisible = Convert.ToBoolean(rand.Next(0,2))
            };
        }
    }
}
