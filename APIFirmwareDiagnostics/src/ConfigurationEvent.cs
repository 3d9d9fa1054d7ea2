/*
 * Event payloads: one setting with its decoded value, and a list of setting names.
 */
using System;
using System.Collections.Generic;
using SRTA;

namespace API.FirmwareDiagnostics
{
    public class ConfigurationEvent : EventArgs
    {
        public SrtaConfiguration Name { get; set; }
        public double Value { get; set; }
    }

    public class ConfigurationListEvent : EventArgs
    {
        public List<SrtaConfiguration> Names;

        public ConfigurationListEvent()
        {
            // The list starts empty rather than null.
            Names = new List<SrtaConfiguration>();
        }
    }
}
