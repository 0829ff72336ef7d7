// Stand-in for Swashbuckle.Core's document generator and UI (the package is not served here): the
// handlers behind swagger/docs/{apiVersion} and swagger/ui/index. The document is built from the
// Web API's IApiExplorer, then the configured operation and document filters are applied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Swashbuckle.Swagger;

namespace Swashbuckle.Application
{
    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly SwaggerDocsConfig _config;

        public SwaggerDocsHandler(SwaggerDocsConfig config)
        {
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!string.Equals(request.GetRouteData().Values["apiVersion"] as string, _config.Version, StringComparison.Ordinal))
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.NotFound, "Unknown API version"));

            var document = GetSwagger(request.GetConfiguration().Services.GetApiExplorer(), request.RequestUri);
            var json = JsonConvert.SerializeObject(document, _config.Indented ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        private SwaggerDocument GetSwagger(IApiExplorer apiExplorer, Uri requestUri)
        {
            var schemaRegistry = new SchemaRegistry();
            var document = new SwaggerDocument
            {
                info = new Info { version = _config.Version, title = _config.Title },
                host = requestUri.Authority,
                schemes = new List<string> { requestUri.Scheme },
                paths = new Dictionary<string, PathItem>(),
                securityDefinitions = _config.ApiKeys.Count == 0 ? null
                    : _config.ApiKeys.ToDictionary(key => key.Key, key => key.Value.Scheme)
            };

            foreach (var apiDescription in apiExplorer.ApiDescriptions)
            {
                var path = "/" + apiDescription.RelativePath.Split('?')[0];
                if (!document.paths.TryGetValue(path, out var pathItem))
                    document.paths[path] = pathItem = new PathItem();

                var operation = CreateOperation(apiDescription);
                foreach (var filter in _config.OperationFilters)
                    filter.Apply(operation, schemaRegistry, apiDescription);

                switch (apiDescription.HttpMethod.Method.ToLowerInvariant())
                {
                    case "get": pathItem.get = operation; break;
                    case "put": pathItem.put = operation; break;
                    case "post": pathItem.post = operation; break;
                    case "delete": pathItem.delete = operation; break;
                    case "options": pathItem.options = operation; break;
                    case "head": pathItem.head = operation; break;
                    case "patch": pathItem.patch = operation; break;
                }
            }

            foreach (var filter in _config.DocumentFilters)
                filter.Apply(document, schemaRegistry, apiExplorer);
            return document;
        }

        private Operation CreateOperation(ApiDescription apiDescription)
        {
            var controllerName = apiDescription.ActionDescriptor.ControllerDescriptor.ControllerName;
            var parameters = apiDescription.ParameterDescriptions
                .Where(p => p.ParameterDescriptor != null)
                .Select(p => CreateParameter(p, apiDescription.RelativePath))
                .ToList();
            // Here every operation gets one 200 response with no schema, whereas Swashbuckle
            // derives the response schema from the action's return type.
            return new Operation
            {
                tags = new List<string> { controllerName },
                operationId = controllerName + "_" + apiDescription.ActionDescriptor.ActionName,
                consumes = apiDescription.SupportedRequestBodyFormatters
                    .SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                produces = apiDescription.SupportedResponseFormatters
                    .SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                // Left null for an action without parameters, as the operation filters expect.
                parameters = parameters.Count == 0 ? null : parameters,
                responses = new Dictionary<string, Response> { ["200"] = new Response { description = "OK" } }
            };
        }

        private Parameter CreateParameter(ApiParameterDescription description, string relativePath)
        {
            var type = Nullable.GetUnderlyingType(description.ParameterDescriptor.ParameterType)
                       ?? description.ParameterDescriptor.ParameterType;
            var parameter = new Parameter
            {
                name = description.Name,
                required = !description.ParameterDescriptor.IsOptional
            };
            if (description.Source == ApiParameterSource.FromBody)
            {
                parameter.@in = "body";
                // In this stub a body parameter's schema holds only a type name, whereas
                // Swashbuckle registers the full model schema in the schema registry and refers to
                // it from the document's definitions.
                parameter.schema = new Schema { type = TypeName(type) };
                return parameter;
            }

            parameter.@in = relativePath.Contains("{" + description.Name + "}") ? "path" : "query";
            parameter.type = TypeName(type);
            if (type.IsEnum)
            {
                parameter.@enum = _config.EnumsAsStrings
                    ? Enum.GetNames(type).Select(n => (object)(_config.CamelCaseEnums ? char.ToLowerInvariant(n[0]) + n.Substring(1) : n)).ToList()
                    : Enum.GetValues(type).Cast<object>().Select(v => (object)Convert.ToInt64(v)).ToList();
            }
            return parameter;
        }

        private string TypeName(Type type)
        {
            if (type.IsEnum)
                return _config.EnumsAsStrings ? "string" : "integer";
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "boolean";
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                    return "integer";
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: return "number";
                case TypeCode.String: case TypeCode.Char: case TypeCode.DateTime: return "string";
                default: return type == typeof(Guid) ? "string" : "object";
            }
        }
    }

    internal class SwaggerUiHandler : HttpMessageHandler
    {
        private readonly string _docsPath;
        private readonly SwaggerUiConfig _config;

        public SwaggerUiHandler(string docsPath, SwaggerUiConfig config)
        {
            _docsPath = docsPath;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var apiKey = _config.ApiKeyName == null ? ""
                : $"<p>API key: <code>{WebUtility.HtmlEncode(_config.ApiKeyName)}</code> ({WebUtility.HtmlEncode(_config.ApiKeyIn)})</p>";
            // This stub's page is a short hand-written list of operations, not the swagger-ui
            // application that Swashbuckle serves.
            var html = $@"<!DOCTYPE html>
<html>
<head><meta charset=""utf-8""><title>API docs</title></head>
<body>
<h1 id=""title"">API docs</h1>
{apiKey}
<p>Document: <a href=""{_docsPath}"">{_docsPath}</a></p>
<ul id=""paths""></ul>
<script>
fetch('{_docsPath}').then(function (r) {{ return r.json(); }}).then(function (doc) {{
  document.getElementById('title').textContent = doc.info.title + ' ' + doc.info.version;
  var list = document.getElementById('paths');
  Object.keys(doc.paths).forEach(function (path) {{
    Object.keys(doc.paths[path]).forEach(function (method) {{
      var op = doc.paths[path][method], item = document.createElement('li');
      item.textContent = method.toUpperCase() + ' ' + path + (op.tags ? '  [' + op.tags.join(', ') + ']' : '') +
        (op.parameters ? '  (' + op.parameters.map(function (p) {{ return p.name + ' in ' + p['in']; }}).join(', ') + ')' : '');
      list.appendChild(item);
    }});
  }});
}});
</script>
</body>
</html>";
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(html, Encoding.UTF8, "text/html")
            });
        }
    }
}
