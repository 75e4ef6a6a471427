using System;

namespace Ixmebex.KnxPanel
{
    static class ManufacturerConstants
    {
        public const string QRCodeFile = "QR_SP08.png";
        public const string ManufacturerDirectory = @"Fennorio\KnxSmartPanel";
        public const string FileExtension = ".ksp";
        public const string Copyright = "Copyright © Example Controls 2021";
        public const string CompanyName = "Example Controls";
        public const string AppCompanyName = "Example Controls";
        public const string AssemblyTitle = "FENNORIO KNX Smart Panel 8";
        /// <summary>
        /// Being const, this value is copied into every compiled use, so changing it needs the
        /// dependent code rebuilt.
        /// </summary>
        public const Boolean IgnoreMissingExtensionInfo = false;
        public const ushort KnxManufacturerId = 4;
        public const string AppName = "FENNORIO KNX Smart Panel 8";
        public const string AppId = "M0004-A0131";
    }
}
