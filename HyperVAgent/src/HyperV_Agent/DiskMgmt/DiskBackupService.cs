/*
 * Writes each changed range that HyperVFacade.GetVirtualDiskChanges reports for a disk, reference
 * point and byte window into a file, one entry per line. It returns the total byte length of those
 * ranges. DdBoostService.WriteRawIncrementDataToDdBoostAsync later reads this file back to copy
 * just those ranges. A failure is logged under the task id and rethrown, and the file written so
 * far stays on disk.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Management.Automation;
using DiscUtils;
using HyperVAgent.model;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using HyperVAgent.Models;
using HyperVAgent.WqlCommandBuilders;
using HyperVAgent.Wmi;
using HyperVAgent.Logging;

namespace HyperV_Agent.DiskMgmt
{
    public static class DiskBackupService
    {
        public static ulong CreateRctMap(string diskId, string taskGuid, string rctId, ulong byteOffset, ulong byteLength, string fileName)
        {
            HyperVFacade hyperVFacade = new HyperVFacade();

            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
            };
            var serializer = JsonSerializer.Create(settings);

            ulong cbt = 0;
            using (var streamWriter = new StreamWriter(new FileStream(fileName, FileMode.Create)))
            using (JsonTextWriter writer = new JsonTextWriter(streamWriter))
            {
                try
                {
                    foreach (var changedSector in hyperVFacade.GetVirtualDiskChanges(diskId, rctId, byteOffset, byteLength))
                    {
                        // Sums byteLength over all reported ranges. For example, ranges of 4096
                        // and 65536 bytes return 69632.
                        cbt += changedSector.byteLength;

                        // Each entry becomes compact JSON and is then written again as a JSON
                        // string, so a line looks like "{\"byteOffset\":...}". The reader strips
                        // the outer quotes and the backslashes. The newline ends each entry's
                        // line.
                        serializer.Serialize(writer, JsonConvert.SerializeObject(changedSector, Formatting.None));
                        writer.WriteWhitespace("\n");
                    }
                }
                catch (Exception ex)
                {
                    NLogger.logger.Error($"[{taskGuid}] {ex}");
                    throw; // rethrowing the exception preserves the stack trace
                }
            }

            return cbt;
        }
    }
}
