/*
 * Defines the XML shape of a product for XmlSerializer: a product root with id and name
 * attributes, a price element with currency and amount, and a content element with descriptions
 * and a wrapped list of image strings. GetMock builds a filled sample product for a given id, with
 * a random whole-number amount and GUID-suffixed text so that repeated mocks differ.
 */
using DortaVel.SimpleRest.Core.Extensions;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace DortaVel.SimpleRest.WebTest.Entities
{
    [XmlType("price")]
    public class Price
    {
        [XmlElement("currency")]
        public string Currency { get; set; }

        [XmlElement("amount")]
        public decimal Amount { get; set; }
    }

    [XmlType("content")]
    public class Content
    {
        /// <summary>
        /// Each string is written as an image element inside one images wrapper element; with
        /// IsNullable false, a null list writes no images element rather than a nil one.
        /// </summary>
        [XmlArray("images", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        [XmlArrayItem("image", Type = typeof(string), IsNullable = false)]
        public List<string> ImageUris { get; set; }

        [XmlElement("short-desc")]
        public string ShortDescription { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }
    }

    [XmlRoot("product", Namespace="http://api.softslate.com/v1/schemas")]
    public class Product
    {
        /// <summary>
        /// One Random instance is shared by every GetMock call instead of being created per call.
        /// </summary>
        private static Random random = new Random();

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("price")]
        public Price Price { get; set; }

        [XmlElement("content")]
        public Content Content { get; set; }

        public static Product GetMock(String id) {
            return new Product() {
                Id = id,
                Name = "Some Name - " + Guid.NewGuid().ToString(),
                Price = new Price() {
                    Currency = "USD",
                    Amount = random.Next(1,100)
                },
                Content = new Content() {
                    Description = "Some description here that is reaally long and descriptive " + Guid.NewGuid().ToString(),
                    ShortDescription = "Short Desc " + Guid.NewGuid().ToString(),
                    ImageUris = new List<string>() {
                        "http://images.crestock.com/340000-349999/342739-xs.jpg",
                        "https://www.google.com/logos/2012/bram-stoker-2012-hp.jpg"
                    }
                }
            };
        }
    }
}
