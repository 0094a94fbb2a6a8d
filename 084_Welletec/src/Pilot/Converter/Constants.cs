/*
 * Holds the fixed product name, description and vendor folder strings for the converter plugin.
 */
using System;

namespace Welletec.Pilot.Converter
{
    internal class Constants
    {
        public const string PRODUCT_NAME = "Pilot-Converter";
        public const string PRODUCT_DESCRIPTION = "Pilot-Converter plugin for ЛОЦМАН-ПГС";
        public const string VENDOR_FOLDER = "WELLETEC";
    }
}
