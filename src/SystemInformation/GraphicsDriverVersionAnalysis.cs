/*
 * Decides whether a machine's graphics driver is recent enough. It scans video processor
 * descriptions for the first one whose text names a known vendor and whose driver date parses. The
 * constructor stores that vendor and date and picks a required date for the vendor. IsOk compares
 * the actual date with the required one. IsCritical also compares it with a fixed, older
 * threshold. ToString lists the public properties by reflection.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Eltador.SystemInformation
{
    public struct GraphicsDriverVersionAnalysis
    {
        private readonly List<VideoProcessorDesc> _videoProcessorDescs;

        // ReSharper disable InconsistentNaming
        private readonly DateTime? _DriverDateTimeActual;
        private readonly DateTime? _DriverDateTimeRequired;
        // ReSharper restore InconsistentNaming

        public DateTime? DriverDateTimeActual => _DriverDateTimeActual;
        public DateTime? DriverDateTimeRequired => _DriverDateTimeRequired;
        public DateTime CriticalDriverDateTimeRequired { get; }
        public AdapterType AdapterType { get; }

        public GraphicsDriverVersionAnalysis(List<VideoProcessorDesc> videoProcessorDescs)
        {
            _videoProcessorDescs = videoProcessorDescs;

            _DriverDateTimeActual = null;
            _DriverDateTimeRequired = null;
            AdapterType = AdapterType.Unknown;

            // The loop stops at the first description that gives both a known adapter type and a
            // parsed date. If none does, the actual date ends null, the required date stays null,
            // and AdapterType is left as set by the last description examined.
            foreach (var description in _videoProcessorDescs)
            {
                AdapterType = GetAdapterType(description);
                if (AdapterType == AdapterType.Unknown) continue;

                _DriverDateTimeActual = ParseFromString(description.DriverDate);
                if (DriverDateTimeActual == null) continue;

                // Apple has no case here, so for an Apple adapter the required date stays null and
                // IsOk reports true.
                switch (AdapterType)
                {
                    case AdapterType.Nvidia:
                        _DriverDateTimeRequired = new DateTime(2018, 10, 1);
                        break;

                    case AdapterType.Amd:
                        _DriverDateTimeRequired = new DateTime(2018, 12, 1);
                        break;
                }

                break;
            }

            CriticalDriverDateTimeRequired = new DateTime(2017, 9, 1);
        }

        private static DateTime? ParseFromString(string? dateTime)
        {
            DateTime? parsedDateTime;

            if (string.IsNullOrEmpty(dateTime))
                parsedDateTime = null;
            else
            {
                // The first eight characters are read as year, month and day digits, and anything
                // after them is ignored. A string shorter than eight characters, non-numeric text
                // or an impossible date throws inside the try and yields null.
                try
                {
                    var year = dateTime!.Substring(0, 4);
                    var month = dateTime.Substring(4, 2);
                    var day = dateTime.Substring(6, 2);

                    var yearToInt = int.Parse(year);
                    var monthToInt = int.Parse(month);
                    var dayToInt = int.Parse(day);

                    parsedDateTime = new DateTime(yearToInt, monthToInt, dayToInt);
                }
                catch (Exception)
                {
                    parsedDateTime = null;
                }
            }

            return parsedDateTime;
        }

        private static AdapterType GetAdapterType(VideoProcessorDesc videoProcessorDesc)
        {
            // Vendors are found as case-insensitive substrings of the three fields joined with
            // spaces. They are checked in order, so text containing both "nvidia" and "amd"
            // resolves to Nvidia.
            var searchPool =
                $"{videoProcessorDesc.AdapterCompatibility} {videoProcessorDesc.Description} {videoProcessorDesc.VideoProcessor}";

            if (searchPool.Contains("nvidia", StringComparison.InvariantCultureIgnoreCase)) return AdapterType.Nvidia;
            if (searchPool.Contains("amd", StringComparison.InvariantCultureIgnoreCase)) return AdapterType.Amd;
            if (searchPool.Contains("apple", StringComparison.InvariantCultureIgnoreCase)) return AdapterType.Apple;
            return AdapterType.Unknown;
        }

        public bool IsOk()
        {
            // A missing date on either side counts as acceptable, so an unknown adapter or an
            // unparseable driver date never fails the check.
            if (!DriverDateTimeActual.HasValue || !DriverDateTimeRequired.HasValue)
                return true;

            return DriverDateTimeActual.Value >= DriverDateTimeRequired.Value;
        }

        public bool IsCritical()
        {
            if (IsOk())
                return false;

            // IsOk being false means both dates exist, so this compares the actual date only with
            // the fixed critical threshold.
            return DriverDateTimeActual.HasValue && DriverDateTimeActual.Value < CriticalDriverDateTimeRequired;
        }

        public override string ToString()
        {
            var type = GetType();
            // GetFields returns only public instance fields and every field here is private, so
            // the output comes from the properties alone.
            var fieldInfos = type.GetFields();
            var propertyInfos = type.GetProperties();

            // A lambda inside a struct cannot capture this, so the struct is copied into a local
            // that the reflection callbacks box and read.
            var thisObject = this;

            var values = new Dictionary<string, object?>();

            Array.ForEach(fieldInfos, field => values.Add(field.Name, field.GetValue(thisObject)));

            Array.ForEach(propertyInfos, property =>
            {
                if (!property.CanRead)
                    return;

                values.Add(property.Name, property.GetValue(thisObject));
            });

            // string.Join formats each dictionary entry as a KeyValuePair, giving "[Name, Value]"
            // items separated by commas.
            return string.Join(", ", values);
        }
    }
}
