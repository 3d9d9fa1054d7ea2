/*
 * Holds eight smoothing settings, created so no slot is null, and builds the parameter key for a
 * SmoothingIndex.
 */
using System.Collections.Generic;
using Motion.Common;

namespace Motion.Signal.Common
{
    public class SmoothingSettings
    {
        public List<SmoothingSetting> Values { get; set; }

        public SmoothingSettings()
        {
            Values = new List<SmoothingSetting>(8);
            for (var index = 0; index < 8; index++)
            {
                Values.Add(new SmoothingSetting());
            }
        }

        public static string GetAlgorithmKey(SmoothingIndex index)
        {
            // The key is BufferSize followed by the enum's numeric value, so an index whose value
            // is 3 gives BufferSize3.
            return
                $"BufferSize{(int)index}";
        }
    }
}
