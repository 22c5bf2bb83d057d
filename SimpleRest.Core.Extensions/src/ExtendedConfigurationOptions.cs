/*
 * Formatting switches for the XML and JSON formatters of the ExtendedConfiguration that owns these
 * options. Setting either default property stores the value and copies it at once to
 * IsMediaFormatted on the first formatter of that type in the parent's list. IsXsdFormatted is
 * only stored here.
 */
using SimpleRest.Core.Extensions.Media;
using SimpleRest.Serialization;
using System.Linq;

namespace SimpleRest.Core.Extensions
{
    public class ExtendedConfigurationOptions
    {
        private bool isDefaultXmlMediaTypeFormatted;
        private bool isDefaultJsonMediaTypeFormatted;
        public bool IsXsdFormatted { get; set; }
        public bool IsDefaultXmlMediaTypeFormatted
        {
            get { return this.isDefaultXmlMediaTypeFormatted; }
            set
            {
                this.isDefaultXmlMediaTypeFormatted = value;
                SetDefaultXmlFormatter();
            }
        }
        public bool IsDefaultJsonMediaTypeFormatted
        {
            get { return this.isDefaultJsonMediaTypeFormatted; }
            set
            {
                this.isDefaultJsonMediaTypeFormatted = value;
                SetDefaultJsonFormatter();
            }
        }
        /// <summary>
        /// Set once by the internal constructor; it is the owner whose formatter list the setters
        /// change.
        /// </summary>
        private readonly ExtendedConfiguration Parent;

        /// <summary>
        /// Does nothing when there is no parent, no formatter list or no JSON formatter. Formatters
        /// added later are not updated until the property is set again.
        /// </summary>
        internal void SetDefaultJsonFormatter()
        {
            if (Parent == null || Parent.MediaTypeFormatters == null)
            {
                return;
            }
            var formatter = Parent.MediaTypeFormatters.FirstOrDefault(d => d is JsonMediaTypeFormatter);
            if (formatter != null)
            {
                (formatter as JsonMediaTypeFormatter).IsMediaFormatted = this.IsDefaultJsonMediaTypeFormatted;
            }
        }

        /// <summary>
        /// Same as SetDefaultJsonFormatter, but for the first XML formatter.
        /// </summary>
        internal void SetDefaultXmlFormatter()
        {
            if (Parent == null || Parent.MediaTypeFormatters == null)
            {
                return;
            }
            var formatter = Parent.MediaTypeFormatters.FirstOrDefault(d => d is XmlMediaTypeFormatter);
            if (formatter != null)
            {
                (formatter as XmlMediaTypeFormatter).IsMediaFormatted = this.IsDefaultXmlMediaTypeFormatted;
            }
        }
        internal ExtendedConfigurationOptions(ExtendedConfiguration parent)
        {
            this.Parent = parent;
        }
    }
}
