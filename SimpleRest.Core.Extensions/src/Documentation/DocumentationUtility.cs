/*
 * Builds the Options documentation for a registered service, either through a caller's
 * DocumentationHandler or by reflection over attributes. The reflective version first lists each
 * configured media type formatter with its description. Then, for each service type found among
 * the service's routes, it gathers class-level descriptions, links and status codes. It groups
 * that type's operations into one Resource per path, with one HttpMethod per operation. A second
 * GeneralDescriptionAttribute across those types aborts with GeneralDescriptionException.
 */
using SimpleRest.Core.Extensions.Exceptions;
using SimpleRest.Core.Routing;
using SimpleRest.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SimpleRest.Core.Extensions.Documentation
{
    public static class DocumentationUtility
    {
        /// <summary>
        /// Checks that the type is a valid service, then leaves the whole document to the handler
        /// and returns its result as is.
        /// </summary>
        public static Options GetOptions(this System.Type serviceType, Configuration configuration, DocumentationHandler getOptionsFunc)
        {
            if (serviceType.IsValidService() == false)
            {
                throw new Exception("Service type specified must be a valid service.");
            }
            return getOptionsFunc(serviceType, configuration);
        }

        public static Options GetOptions(this System.Type serviceType, Configuration configuration)
        {
            if (serviceType.IsValidService() == false)
            {
                throw new Exception("Service type specified must be a valid service.");
            }
            var doc = new Options();
            var resources = new List<Resource>();
            var generalDescriptionFound = false;

            //iterate through the service, if more than general description is provided within the service, throw exception
            var routes = RouteUtility.GetRegisteredServiceRoutes(serviceType);
            var serviceTypeList = routes.Select(d => d.ServiceType).ToList();
            foreach (var formatter in configuration.MediaTypeFormatters)
            {
                // The list is created with the first formatter, so a configuration without
                // formatters leaves MediaTypeFormatters null.
                if(doc.MediaTypeFormatters == null)
                {
                    doc.MediaTypeFormatters = new List<MediaTypeFormatter>();
                }
                if (doc.MediaTypeFormatters != null)
                {
                    string description = null;
                    // Inherited attributes count too. If several match, the last one read supplies
                    // the description, which stays null when none does.
                    var attributes = formatter.GetType().GetCustomAttributes(true);
                    foreach (var attribute in attributes)
                    {
                        if (attribute is GeneralDescriptionAttribute)
                        {
                            description = (attribute as GeneralDescriptionAttribute).Description;
                        }
                    }
                    doc.MediaTypeFormatters.Add(new MediaTypeFormatter()
                    {
                        Description = description,
                        SupportedMediaTypes = formatter.SupportedMediaTypes.ToList()
                    });
                }
            }
            foreach (var routeServiceType in serviceTypeList)
            {
                foreach (var attribute in routeServiceType.GetCustomAttributes(true))
                {
                    if (attribute is GeneralDescriptionAttribute)
                    {
                        // Types are checked in list order; the second description found throws,
                        // naming that type's route prefix.
                        if (generalDescriptionFound)
                        {
                            throw new GeneralDescriptionException(RouteUtility.GetRoutePrefix(routeServiceType));
                        }
                        generalDescriptionFound = true;
                        doc.Description = (attribute as GeneralDescriptionAttribute).Description;
                    }
                    if (attribute is LinkDescriptionAttribute)
                    {
                        if(doc.Links == null)
                        {
                            doc.Links = new List<Link>();
                        }
                        // Links and status codes from all types go into the same service-level
                        // lists, which stay null if none appear.
                        doc.Links.Add((attribute as LinkDescriptionAttribute).GetLink());
                    }
                    if (attribute is StatusCodeDescriptionAttribute)
                    {
                        if (doc.HttpStatusCodes == null)
                        {
                            doc.HttpStatusCodes = new List<HttpStatusCode>();
                        }
                        doc.HttpStatusCodes.Add((attribute as StatusCodeDescriptionAttribute).GetValue());
                    }
                }
                string prevUriTemplate = "";
                Resource resource = null;
                // Sorting by path (the template without its query string) puts operations with the
                // same path next to each other, so one Resource collects all of their verbs.
                var operations = RouteUtility.GetOperations(routeServiceType).OrderBy(d => d.UriTemplate.Split('?')[0].Trim('/').ToLower()).ToList();
                foreach (var operation in operations)
                {
                    // Compares the path without its query string, case-insensitively. Example:
                    // "users?id={id}" and "/Users" share one resource. The first operation always
                    // starts one, even at the empty root path.
                    if (resource == null || prevUriTemplate.Split('?')[0].Trim('/').ToLower() != operation.UriTemplate.Split('?')[0].Trim('/').ToLower())
                    {
                        if (resource != null)
                        {
                            resources.Add(resource);
                        }
                        resource = new Resource();
                        resource.HttpMethods = new List<HttpMethod>();
                    }
                    // Example: the template "users/{id}?active={a}" gives FullUri
                    // "/users/{id}?active={a}" and BaseUri "/users/{id}".
                    var baseUri = "/" + operation.UriTemplate.Trim('/');
                    // Every operation of the group resets BaseUri. Paths in a group differ only by
                    // case, so the casing of the last operation is kept.
                    resource.BaseUri = "/" + (baseUri.Split('?')[0].Trim('/'));
                    // These URIs use the ".XSD" and ".SAMPLE" suffixes that the route hooks also
                    // append. They are null when the flag is off or the configuration is not an
                    // ExtendedConfiguration.
                    resource.XsdUri = configuration != null && configuration is ExtendedConfiguration && (configuration as ExtendedConfiguration).IsAutoXsdRoutingEnabled ? (resource.BaseUri + ".XSD") : null;
                    resource.SampleResponseUri = configuration != null && configuration is ExtendedConfiguration && (configuration as ExtendedConfiguration).IsSampleResponseEnabled ? (resource.BaseUri + ".SAMPLE") : null;

                    // Defaults to empty rather than null when the method has no description. The
                    // operation-level lists are created for every operation, so they are empty
                    // rather than null when no attribute fills them.
                    string description = "";
                    var statusCodes = new List<HttpStatusCode>();
                    var links = new List<Link>();
                    var parameters = new List<Parameter>();
                    var attributes = operation.TargetMethod.GetCustomAttributes(true);
                    foreach (var attribute in attributes)
                    {
                        if (attribute is GeneralDescriptionAttribute)
                        {
                            description = (attribute as GeneralDescriptionAttribute).Description;
                        }
                        if (attribute is StatusCodeDescriptionAttribute)
                        {
                            statusCodes.Add((attribute as StatusCodeDescriptionAttribute).GetValue());
                        }
                        if (attribute is LinkDescriptionAttribute)
                        {
                            links.Add((attribute as LinkDescriptionAttribute).GetLink());
                        }
                        if (attribute is ParameterDescriptionAttribute)
                        {
                            parameters.Add((attribute as ParameterDescriptionAttribute).GetParameter());
                        }
                    }

                    resource.HttpMethods.Add(new HttpMethod()
                    {
                        Description = description,
                        HttpStatusCodes = statusCodes,
                        Parameters = parameters,
                        Links = links,
                        Verb = operation.HttpMethod,
                        FullUri = baseUri
                    });
                    // The raw template is kept here; the grouping test above strips its query
                    // string and case again.
                    prevUriTemplate = operation.UriTemplate;
                }
                // Adds the last resource of each type; a type with no operations adds none.
                if (resource != null)
                {
                    resources.Add(resource);
                }
                // Every type adds to one shared list, so the result holds the resources of all
                // types. With no types at all, Resources stays null.
                doc.Resources = resources;
            }
            return doc;
        }
    }
}
