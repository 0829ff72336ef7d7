/*
 * Holds the JSON settings for VM data, writing dates as "yyyy-MM-dd HH:mm:ss" and enums as names.
 * GetFromJson builds a VMachine and ignores nulls and unknown members. DdBoostFileService writes
 * with the same date converter, so changing the format affects both sides.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using HyperVAgent.PowerShell.HyperV.VmClasses;

namespace HyperV_Agent.PowerShell.HyperV.VmUtils
{
    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    internal class VmSerialization
    {
        internal DateTimeConverterBase DateConverter()
        {
            return new IsoDateTimeConverter {DateTimeFormat = "yyyy-MM-dd HH:mm:ss"};
        }

        internal VMachine GetFromJson(string vmJsonDefinition)
        {
            var serializerSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            serializerSettings.Converters.Add(DateConverter());
            serializerSettings.Converters.Add(new StringEnumConverter());

            return JsonConvert.DeserializeObject<VMachine>(vmJsonDefinition, serializerSettings);
        }
    }
}
