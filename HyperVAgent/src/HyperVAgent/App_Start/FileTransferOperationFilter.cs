/*
 * Adjusts the Swagger description that Swashbuckle builds for each Web API action, so the
 * generated UI can send and receive raw files and the custom headers that controllers read from
 * the request. Apply compares the operation's operationId with fixed names and runs one or more
 * helpers on it. An operation can match several blocks, and the helpers run in block order.
 * Helpers either replace content types and responses or append header and form parameters. Some
 * helpers create a missing parameter list and others add to it directly, so which actions may lack
 * declared parameters depends on the helper chosen.
 */
using System.Collections.Generic;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace HyperVAgent.App_Start
{
    /// <summary>
    /// Patches generated operations by operationId, declaring binary bodies and header parameters
    /// that controllers read by hand and reflection cannot see.
    /// </summary>
    public class FileTransferOperationFilter : IOperationFilter
    {
        /// <summary>
        /// Called once per operation. The blocks are separate ifs, not else-ifs, so every matching
        /// block changes the same operation object. String.Equals is ordinal and case-sensitive, so
        /// names like "testBackup" and "uploadToDd" match only that exact casing.
        /// </summary>
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            // Equals throws if an operation has no operationId, so every action reaching this
            // filter must have one.
            if (operation.operationId.Equals("testBackup") ||
                operation.operationId.Equals("DownloadVmConfiguration") ||
                operation.operationId.Equals("DownloadFullBackup")||
                operation.operationId.Equals("DownloadChangelist"))
            {
                FileDownloadSetup(operation);
            }

            // vmId is optional, so the UI lets these three calls leave it out. VmIdHeaderParam
            // also skips actions that have no parameter list.
            if (operation.operationId.Equals("ReferencePointDelete") ||
                operation.operationId.Equals("JobGetRelatedSnapshot") ||
                operation.operationId.Equals("JobGetRelatedReferencePoint"))
            {
                VmIdHeaderParam(operation);
            }

            // DownloadChangelist gets both binary output and change headers, so it appears in two
            // blocks.
            if (operation.operationId.Equals("DownloadChangelist"))
            {
                VirtualDiskChangesSetup(operation);
            }

            // Only the change headers are added for an upload. Unlike DownloadChangelist, this
            // operation keeps its generated content types and responses.
            if (operation.operationId.Equals("UploadChangelist"))
            {
                VirtualDiskChangesSetup(operation);
            }

            // IncrementDownloadSetup already runs the file download setup, which is why this id is
            // not in the first block.
            if (operation.operationId.Equals("DownloadIncrementalBackup"))
            {
                IncrementDownloadSetup(operation);
            }

            // Adds to the list directly, so MergeIncremental must declare at least one parameter
            // of its own.
            if (operation.operationId.Equals("MergeIncremental"))
            {
                operation.parameters.Add(new Parameter() { name = "vmName", @in = "header", required = true, type = "string" });
            }

            // rctId is the only optional header here. diskSize is declared as a string here but as
            // an integer in IncrementDownloadSetup, so the UI checks the two differently.
            if (operation.operationId.Equals("UploadIncremental"))
            {
                operation.parameters.Add(new Parameter() {name = "vmName", @in = "header", required = true, type = "string"});
                operation.parameters.Add(new Parameter() {name = "rctId", @in = "header", required = false,type = "string"});
                operation.parameters.Add(new Parameter() {name = "diskSize", @in = "header", required = true, type = "string"});
                operation.parameters.Add(new Parameter() {name = "devicePath", @in = "header", required = true, type = "string"});
            }

            if (operation.operationId.Equals("UploadDiskMetaData"))
            {
                operation.parameters.Add(new Parameter() {name = "diskMetDefinition", @in = "header", required = true, type = "string"});
            }

            // ByteLength is a string here, while VirtualDiskChangesSetup declares a header of the
            // same name as an integer.
            if (operation.operationId.Equals("UploadIncrementalAndRct"))
            {
                operation.parameters.Add(new Parameter() {name = "rctId", @in = "header", required = true, type = "string"});
                operation.parameters.Add(new Parameter() { name = "ByteLength", @in = "header", required = true, type = "string" });
            }

            // Both paths travel as required headers, not in the body, so the UI will not send the
            // call until both are filled.
            if (operation.operationId.Equals("uploadToDd"))
            {
                operation.parameters.Add(new Parameter() { name = "sourceFile", @in = "header", required = true, type = "string" });
                operation.parameters.Add(new Parameter() { name = "destinationFile", @in = "header", required = true, type = "string" });
            }

            if (operation.operationId.Equals("DeleteRct"))
            {
                // Parameterless actions have a null list, so it is created before adding.
                if (operation.parameters == null)
                    operation.parameters = new List<Parameter>();
                operation.parameters.Add(new Parameter { name = "vmName", @in = "header", required = true, type = "string" });
                operation.parameters.Add(new Parameter { name = "diskName", @in = "header", required = true, type = "string" });
            }

            if (operation.operationId.Equals("UploadVmConfig"))
            {
                VmConfigUploadSetup(operation);
            }

            // Example: if UploadFullBackup declares no parameters, UploadSetup creates the list
            // and adds fileToUpload. Then diskPath is added, and GeneralSetup finally adds
            // nodeTaskGuid, giving three parameters.
            if (operation.operationId.Equals("UploadFullBackup"))
            {
                FullBackupUploadSetup(operation);
            }

            if (operation.operationId.Equals("DeleteDisk"))
            {
                DeleteDiskSetup(operation);
            }

            // Runs last for every operation, but adds nothing when parameters is null, so actions
            // without other parameters never show nodeTaskGuid.
            GeneralSetup(operation);
        }

        /// <summary>
        /// The header is marked required, so the UI asks for a nodeTaskGuid on every operation that
        /// had a parameter list or gained one in an earlier helper.
        /// </summary>
        private static void GeneralSetup(Operation operation)
        {
            // nodeTaskGuid ties a request to a node task; the request logger prefixes log lines
            // with it.
            operation.parameters?.Add(
                new Parameter()
                {
                    name = "nodeTaskGuid",
                    @in = "header",
                    required = true,
                    type = "string"
                });
        }

        /// <summary>
        /// The null-conditional add means an action with no parameter list gets no vmId at all,
        /// rather than an error.
        /// </summary>
        private static void VmIdHeaderParam(Operation operation)
        {
            operation.parameters?.Add(
                new Parameter()
                {
                    name = "vmId",
                    @in = "header",
                    required = false,
                    type = "string"
                });
        }

        private static void FileDownloadSetup(Operation operation)
        {
            // Replaces the JSON defaults so the UI offers the response as a file download.
            operation.produces.Clear();
            operation.produces.Add("application/octet-stream");
            // Clearing the responses drops every other status code. The spec then lists only 200
            // with a binary string body, which the UI treats as a file.
            operation.responses.Clear();
            operation.responses.Add("200", new Response
            {
                description = "OK",
                schema = new Schema {type = "string", format = "binary"}
            });
        }

        private static void UploadSetup(Operation operation)
        {
            // Upload actions take a file part, which only multipart/form-data can carry.
            operation.consumes.Clear();
            operation.consumes.Add("multipart/form-data");
            if (operation.parameters == null)
                operation.parameters = new System.Collections.Generic.List<Parameter>();
            // Swagger 2.0 accepts a formData parameter of type file only when the operation
            // consumes multipart/form-data or form-urlencoded, which the lines above set.
            operation.parameters.Add(new Parameter()
            {
                name = "fileToUpload",
                @in = "formData",
                required = true,
                type = "file"
            });
        }

        /// <summary>
        /// Depends on UploadSetup first, which guarantees parameters is not null.
        /// </summary>
        private static void FullBackupUploadSetup(Operation operation)
        {
            UploadSetup(operation);
            operation.parameters.Add(new Parameter()
            {
                name = "diskPath",
                @in = "header",
                required = true,
                type="string"
            });
        }

        /// <summary>
        /// UploadSetup runs first so the list exists. The result is fileToUpload, destinationPath
        /// and newFileName, followed by nodeTaskGuid from GeneralSetup.
        /// </summary>
        private static void VmConfigUploadSetup(Operation operation)
        {
            UploadSetup(operation);
            operation.parameters.Add(new Parameter()
            {
                name = "destinationPath",
                @in = "header",
                required = true,
                type = "string"
            });
            operation.parameters.Add(new Parameter()
            {
                name = "newFileName",
                @in = "header",
                required = true,
                type = "string"
            });
        }

        private static void VirtualDiskChangesSetup(Operation operation)
        {
            // Throws if parameters is null; both callers must have at least one declared
            // parameter.
            operation.parameters.Add(new Parameter()
            {
                name = "ResilientChangeTrackingID",
                @in = "header",
                required = true,
                type = "string"
            });
            // ByteOffset and ByteLength are integer headers, so the UI rejects non-numeric input
            // before sending.
            operation.parameters.Add(new Parameter()
            {
                name = "ByteOffset",
                @in = "header",
                required = true,
                type = "integer"
            });
            operation.parameters.Add(new Parameter()
            {
                name = "ByteLength",
                @in = "header",
                required = true,
                type = "integer"
            });
            // The header name keeps this casing, VmName, while other helpers use vmName. The spec
            // lists header names exactly as given.
            operation.parameters.Add(new Parameter()
            {
                name = "VmName",
                @in = "header",
                required = true,
                type = "string"
            });
        }

        private static void IncrementDownloadSetup(Operation operation)
        {
            // Download setup first, then this; it does not create the parameters list, so the
            // action needs declared parameters.
            FileDownloadSetup(operation);
            operation.parameters.Add(new Parameter()
            {
                name = "rctId",
                @in = "header",
                required = true,
                type = "string"
            });
            operation.parameters.Add(new Parameter()
            {
                name = "diskSize",
                @in = "header",
                required = true,
                type = "integer"
            });
            operation.parameters.Add(new Parameter()
            {
                name = "diskChangelistFile",
                @in = "header",
                required = true,
                type = "string"
            });
            // vmName is lowercase here. With the three headers above and nodeTaskGuid added later,
            // DownloadIncrementalBackup gains five headers on top of its declared parameters.
            operation.parameters.Add(new Parameter()
            {
                name = "vmName",
                @in = "header",
                required = true,
                type = "string"
            });
        }

        private static void DeleteDiskSetup(Operation operation)
        {
            // Guard keeps this safe for a parameterless delete action.
            if (operation.parameters == null)
                operation.parameters = new System.Collections.Generic.List<Parameter>();
            // For a parameterless DeleteDisk, the list ends as diskPath followed by nodeTaskGuid
            // once GeneralSetup runs.
            operation.parameters.Add(new Parameter()
            {
                name = "diskPath",
                @in = "header",
                required = true,
                type = "string"
            });
        }
    }
}
