using System.Collections.Generic;

namespace RALRAREX.Application.License
{
    /// <summary>
    /// The stored license state (JSON, protected by LicenseInformation); the property names are the stored format.
    /// Dates are "yyyyMMdd" strings.
    /// </summary>
    class LicenseInfoFile
    {
        public string Licensee { get; set; }
        public string LastIssuedDate { get; set; }
        public string LastImportedDate { get; set; }
        public int? LastVolume { get; set; }
        public int RemainingDays { get; set; }
        public int ConsumedDays { get; set; }
        public string ConsumedDay { get; set; }
        public int Revision { get; set; }
        /// <summary>
        /// Signature of each imported license and the date of its import.
        /// </summary>
        public Dictionary<string, string> LicenseDates { get; set; }
        public Dictionary<string, int> ConsumedDaysPerProject { get; set; }
        public HashSet<string> ConsumedProjectsToday { get; set; }
        public int TotalAcquiredVolume { get; set; }
    }
}
