/*
 * Configuration that adds the feature flags read by ConfigurationFactory's route hooks and by
 * DocumentationUtility. It also carries a documentation callback and ExtendedOptions for the
 * default formatters.
 */
using SimpleRest.Core.Extensions.Media;
using System.Collections.Generic;

namespace SimpleRest.Core.Extensions
{
    public class ExtendedConfiguration : Configuration
    {
        public readonly ExtendedConfigurationOptions ExtendedOptions;

        /// <summary>
        /// A callback function that will reformate all services for documentation.
        /// Format the Options object as you see fit, add descriptions, etc.
        /// </summary>
        public DocumentationHandler DocumentationHandler { get; set; }
        /// <summary>
        /// The formatters must be set before ExtendedOptions, because the object initializer runs
        /// the option setters, which push false into the XML and JSON formatters in that list. The
        /// flags start false until CreateConfiguration sets them.
        /// </summary>
        internal ExtendedConfiguration()
        {
            this.MediaTypeFormatters = new List<IMediaTypeFormatter>() { new XmlMediaTypeFormatter(), new JsonMediaTypeFormatter() };
            this.ExtendedOptions = new ExtendedConfigurationOptions(this)
            {
                IsDefaultJsonMediaTypeFormatted = false,
                IsDefaultXmlMediaTypeFormatted = false,
                IsXsdFormatted = false
            };
        }

        public bool IsAutoXsdRoutingEnabled { get; set; }
        public bool IsCorrelationHandlerEnabled { get; set; }
        public bool IsAutoServiceDescriptionEnabled { get; set; }
        public bool IsDataAnnotationValidationEnabled { get; set; }
        public bool IsSampleResponseEnabled { get; set; }
    }
}
