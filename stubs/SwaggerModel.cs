// Stand-in for Swashbuckle.Core's Swagger 2.0 object model and filter interfaces (the package is
// not served here): the types and members that this project's filters and the docs handler use.
using System.Collections.Generic;
using System.Web.Http.Description;

namespace Swashbuckle.Swagger
{
    public class SwaggerDocument
    {
        public string swagger = "2.0";
        public Info info;
        public string host;
        public IList<string> schemes;
        public IDictionary<string, PathItem> paths;
        public IDictionary<string, SecurityScheme> securityDefinitions;
    }

    public class Info
    {
        public string version;
        public string title;
    }

    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation options;
        public Operation head;
        public Operation patch;
    }

    public class Operation
    {
        public IList<string> tags;
        public string operationId;
        public IList<string> consumes;
        public IList<string> produces;
        public IList<Parameter> parameters;
        public IDictionary<string, Response> responses;
    }

    public class Parameter
    {
        public string name;
        public string @in;
        public bool? required;
        public string type;
        public IList<object> @enum;
        public Schema schema;
    }

    public class Response
    {
        public string description;
        public Schema schema;
    }

    public class Schema
    {
        public string type;
        public string format;
    }

    public class SecurityScheme
    {
        public string type;
        public string description;
        public string name;
        public string @in;
    }

    /// <summary>
    /// Handed to the filters as Swashbuckle does; this stand-in keeps no schema definitions.
    /// </summary>
    public class SchemaRegistry
    {
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }
}
