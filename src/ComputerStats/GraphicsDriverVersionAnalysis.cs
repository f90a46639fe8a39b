/*
 * Picks the first adapter whose vendor is recognized and whose driver date parses, then stores
 * that date and the vendor's minimum date. All the work happens once in the constructor; IsOk and
 * IsCritical only compare the stored dates. If no adapter qualifies, AdapterType keeps the value
 * found for the last adapter checked. ToString lists the public fields and properties through
 * reflection.
 */
using System.Reflection;

namespace Eltador.ComputerStats;

/// <summary>
/// Utility struct for checking whether the installed graphics adapter driver meets the
/// minimal requirements for a specific graphics adapter vendor.
/// </summary>
public struct GraphicsDriverVersionAnalysis
{
    private readonly List<VideoProcessorDesc> _videoProcessorDescs;

    public GraphicsDriverVersionAnalysis(List<VideoProcessorDesc> videoProcessorDescs)
    {
        _videoProcessorDescs = videoProcessorDescs;

        DriverDateTimeActual = null;
        DriverDateTimeRequired = null;
        AdapterType = AdapterType.Unknown;

        foreach (var currentVideoProcessorDesc in _videoProcessorDescs)
        {
            AdapterType = GetAdapterType(currentVideoProcessorDesc);
            if (AdapterType == AdapterType.Unknown)
            {
                continue;
            }

            // Parsing takes the first eight characters as year, month and day. Example:
            // "20181015…" gives 2018-10-15.
            DriverDateTimeActual = ParseFromString(currentVideoProcessorDesc.DriverDate);
            if (DriverDateTimeActual is null)
            {
                continue;
            }

            // Apple has no case, so its required date stays null and IsOk reports true.
            switch (AdapterType)
            {
                case AdapterType.Amd:
                    DriverDateTimeRequired = new DateTime(2018, 12, 1);
                    break;
                case AdapterType.Nvidia:
                    DriverDateTimeRequired = new DateTime(2018, 10, 1);
                    break;
            }

            // The loop stops at the first adapter that qualifies; later adapters are ignored.
            break;
        }

        // The critical threshold is the same for every vendor and is set even when no adapter
        // qualified.
        CriticalDriverDateTimeRequired = new DateTime(2017, 9, 1);
    }

    public readonly DateTime? DriverDateTimeActual { get; }

    public readonly DateTime? DriverDateTimeRequired { get; }

    public DateTime CriticalDriverDateTimeRequired { get; }

    public AdapterType AdapterType { get; }


    private static DateTime? ParseFromString(string dateTime)
    {
        try
        {
            var yearString = dateTime.Substring(0, 4);
            var monthString = dateTime.Substring(4, 2);
            var dayString = dateTime.Substring(6, 2);

            var year = int.Parse(yearString);
            var month = int.Parse(monthString);
            var day = int.Parse(dayString);

            return new DateTime(year, month, day);
        }
        catch (Exception)
        {
            return null;
        }
    }


    private static AdapterType GetAdapterType(VideoProcessorDesc videoProcessorDesc)
    {
        // Matching is case-insensitive across three fields; a null field matches nothing.
        var adapterCompatibilityLowered = videoProcessorDesc.AdapterCompatibility?.ToLowerInvariant() ?? "";
        var descriptionLowered = videoProcessorDesc.Description?.ToLowerInvariant() ?? "";
        var videoProcessorLowered = videoProcessorDesc.VideoProcessor?.ToLowerInvariant() ?? "";

        // Vendors are checked in a fixed order, so text containing both "nvidia" and "amd"
        // resolves to Nvidia.
        if (adapterCompatibilityLowered.Contains("nvidia") || descriptionLowered.Contains("nvidia") ||
                 videoProcessorLowered.Contains("nvidia"))
        {
            return AdapterType.Nvidia;
        }

        if (adapterCompatibilityLowered.Contains("amd") || descriptionLowered.Contains("amd") ||
            videoProcessorLowered.Contains("amd"))
        {
            return AdapterType.Amd;
        }

        if (adapterCompatibilityLowered.Contains("apple") || descriptionLowered.Contains("apple") ||
            videoProcessorLowered.Contains("apple"))
        {
            return AdapterType.Apple;
        }

        return AdapterType.Unknown;
    }


    public bool IsOk()
    {
        // A missing date on either side counts as acceptable rather than failing.
        if (DriverDateTimeActual is null || DriverDateTimeRequired is null)
        {
            return true;
        }

        return DriverDateTimeActual.Value >= DriverDateTimeRequired.Value;
    }


    public bool IsCritical()
    {
        if (IsOk())
        {
            return false;
        }

        // This point is reached only when the actual date is older than the required one. Example:
        // Nvidia at 2017-06-01 is critical, while 2018-01-01 fails IsOk but is not critical.
        return DriverDateTimeActual?.Date < CriticalDriverDateTimeRequired.Date;
    }


    public override string ToString()
    {
        var type = GetType();
        // GetFields and GetProperties return public members only, so the private adapter list is
        // left out.
        var fields = type.GetFields();
        var properties = type.GetProperties();

        // Lambdas in a struct cannot capture this, so a copy is taken for them to read.
        var thisObject = this;

        var values = new Dictionary<string, object>();

        // add all fields
        Array.ForEach(fields, field => { values.Add(field.Name, field.GetValue(thisObject)); });

        // and all properties
        Array.ForEach(properties, property =>
        {
            if (property.CanRead)
            {
                values.Add(property.Name, property.GetValue(thisObject, null));
            }
        });

        // return the result as a comma-separated string
        return string.Join(", ", values);
    }
}
