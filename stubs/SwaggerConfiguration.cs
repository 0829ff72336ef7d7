// Stand-in for Swashbuckle.Core's configuration API (the package is not served here): the members
// that SwaggerConfig calls. EnableSwagger and EnableSwaggerUi register the routes of the handlers
// that serve the document and the UI page.
using System;
using System.Collections.Generic;
using System.Web.Http;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
        {
            var docsConfig = new SwaggerDocsConfig();
            configure(docsConfig);
            httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null,
                new SwaggerDocsHandler(docsConfig));
            return new SwaggerEnabledConfiguration(httpConfig, docsConfig);
        }
    }

    public class SwaggerEnabledConfiguration
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _docsConfig;

        internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docsConfig)
        {
            _httpConfig = httpConfig;
            _docsConfig = docsConfig;
        }

        public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
        {
            var uiConfig = new SwaggerUiConfig();
            configure(uiConfig);
            // This stub maps only swagger/ui/index to one generated page, whereas Swashbuckle maps
            // swagger/ui/{*assetPath} and serves the embedded swagger-ui assets.
            _httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/index", null, null,
                new SwaggerUiHandler("../docs/" + _docsConfig.Version, uiConfig));
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version;
        internal string Title;
        internal bool Indented;
        internal bool EnumsAsStrings;
        internal bool CamelCaseEnums;
        internal readonly List<IOperationFilter> OperationFilters = new List<IOperationFilter>();
        internal readonly List<IDocumentFilter> DocumentFilters = new List<IDocumentFilter>();
        internal readonly Dictionary<string, ApiKeySchemeBuilder> ApiKeys = new Dictionary<string, ApiKeySchemeBuilder>();

        public void SingleApiVersion(string version, string title)
        {
            Version = version;
            Title = title;
        }

        public void PrettyPrint()
        {
            Indented = true;
        }

        public void DescribeAllEnumsAsStrings(bool camelCase = false)
        {
            EnumsAsStrings = true;
            CamelCaseEnums = camelCase;
        }

        public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new()
        {
            OperationFilters.Add(new TFilter());
        }

        public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new()
        {
            DocumentFilters.Add(new TFilter());
        }

        public ApiKeySchemeBuilder ApiKey(string name)
        {
            var builder = new ApiKeySchemeBuilder();
            ApiKeys[name] = builder;
            return builder;
        }
    }

    public class ApiKeySchemeBuilder
    {
        internal readonly SecurityScheme Scheme = new SecurityScheme { type = "apiKey" };

        public ApiKeySchemeBuilder Description(string description)
        {
            Scheme.description = description;
            return this;
        }

        public ApiKeySchemeBuilder Name(string name)
        {
            Scheme.name = name;
            return this;
        }

        public ApiKeySchemeBuilder In(string apiKeyIn)
        {
            Scheme.@in = apiKeyIn;
            return this;
        }
    }

    public class SwaggerUiConfig
    {
        internal string ApiKeyName;
        internal string ApiKeyIn;

        /// <summary>
        /// This stub only records the key's name and location for the page to print, whereas
        /// Swashbuckle's swagger-ui lets the user enter a key and sends it with each request.
        /// </summary>
        public void EnableApiKeySupport(string name, string apiKeyIn)
        {
            ApiKeyName = name;
            ApiKeyIn = apiKeyIn;
        }
    }
}
