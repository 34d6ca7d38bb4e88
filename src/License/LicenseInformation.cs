/*
 * Keeps a day-based license balance on the local machine. Encrypted JSON copies of a
 * LicenseInfoFile are written to two locations, and on load the readable copy with the highest
 * Revision wins. Every change increments Revision and rewrites all locations, so a stale or
 * missing copy is replaced on the next save. CheckAndSaveOnDemand books at most one day per
 * calendar date, and only after a delay from application start; RegisterProjectUsage credits each
 * project once per booked day. ImportLicenseFile validates a SignedLicense through CanBeImported,
 * adds its Volumen to the remaining days and records its signature so the same file cannot be
 * imported twice.
 */
using RALRAREX.Application.PInvoke;
using log4net;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALRAREX.Application.License
{
    class LicenseInformation
    {
        /// <summary>
        /// Stopping the timer postpones day booking, because CheckAndSaveOnDemand does nothing
        /// until the timer has run for VALIDATION_DELAY.
        /// </summary>
        public static void PauseStartupTimer()
        {
            STARTUP_TIMER.Stop();
        }
        public static void ResumeStartupTimer()
        {
            STARTUP_TIMER.Start();
        }



        /// <summary>
        /// Protect and Unprotect must use the same entropy bytes; if these change, existing stored
        /// copies can no longer be decrypted and are treated as missing.
        /// </summary>
        private static readonly byte[] Entropy = { 0, 0, 0, 0, 0 };
        private static readonly TimeSpan VALIDATION_DELAY = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Starts when the type is initialized, so the validation delay is measured from then,
        /// minus any time spent paused.
        /// </summary>
        private static readonly Stopwatch STARTUP_TIMER = Stopwatch.StartNew();

        /// <summary>
        /// Each location pairs a file path with an optional reference file. After writing, the copy
        /// takes the reference file's timestamps; only the second location has a reference.
        /// </summary>
        private static (string Path, string CreationTimeReference)[] GetLocations()
        {
            string localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string locationA = Path.Combine(localAppDataDir, "RALRAREX4D", "cache.dat");
            return new[]
            {
                (locationA, (string)null),
                (Path.Combine(App.BIN_DIR, "OIS.x86.def"), Path.Combine(App.BIN_DIR, "OIS.dll")),
            };
        }



        readonly LicenseInfoFile info;

        public string LicensedTo => info.Licensee;
        public string LastIssuedAt => FormatDateString(info.LastIssuedDate);
        public string LastImportedDate => FormatDateString(info.LastImportedDate);
        public int? LastVolume => info.LastVolume;
        public int RemainingDays => info.RemainingDays;
        // >= 0: valid, < 0: exceeded
        public bool IsValid => info.RemainingDays >= 0;
        public int ConsumedDays => info.ConsumedDays;
        /// <summary>
        /// Compares against the system date, not the youngest date, so a clock set back before
        /// ConsumedDay makes this false.
        /// </summary>
        public bool IsTodayBooked => info.ConsumedDay != null && IsEqual(info.ConsumedDay, Today(returnYoungest: false));


        /// <summary>
        /// Stored dates are yyyyMMdd strings; a missing date is shown as "-".
        /// </summary>
        private string FormatDateString(string dateString) =>
            dateString != null ? StringToDateTime(dateString).ToShortDateString() : "-";



        /// <summary>
        /// If no location yields a readable file, info stays null, the constructor builds an
        /// expired default, and that default is saved. A save that reaches no location throws.
        /// </summary>
        public static LicenseInformation LoadFromOperatingSystem()
        {
            LicenseInfoFile info = null;
            bool dirty = false;

            var locations = GetLocations();
            foreach (var location in locations)
            {
                var fileFromLocation = TryLoadFile(location.Path);
                if (fileFromLocation == null)
                {
                    dirty = true;
                    continue;
                }

                if (info == null)
                {
                    info = fileFromLocation;
                    continue;
                }

                // On a tie the later location wins and dirty is still set, so matching copies are
                // rewritten anyway.
                if (fileFromLocation.Revision >= info.Revision)
                {
                    info = fileFromLocation;
                    dirty = true;
                }
            }

            var licInfo = new LicenseInformation(info);
            if (dirty)
            {
                if (!licInfo.SaveToOperatingSystem())
                    throw new Exception("Lizenzinformationen konnten nicht geladen/gespeichert werden.");
            }
            return licInfo;
        }

        /// <summary>
        /// With returnYoungest the later of the system date and ConsumedDay is returned. Example:
        /// if the clock reads three days before ConsumedDay, ConsumedDay is returned instead of the
        /// system date.
        /// </summary>
        private string Today(bool returnYoungest)
        {
            var today = DateToString(DateTime.Now.Date);

            if (info.ConsumedDay == null || !returnYoungest)
                return today;

            if (!IsGreater(info.ConsumedDay, today))
                return today;

            return info.ConsumedDay;
        }

        /// <summary>
        /// Expired als Erstes onlinecheck dann fallback auf Systemzeit, darf kein Today über den Online Fall
        /// hinaus werden da  wir sonst den consumed tag anpassen an das expired datum, hätten dann die möglichkeit
        /// bis zum consumed day zurück zu tickern. 
        /// </summary>
        private string GetExpiryReferenceDate()
        {
            // The online time is converted to local time before the date is taken, so it matches
            // the local-date strings used everywhere else.
            var onlineTime = InternetTime.TryGetUtcNow();
            if (onlineTime.HasValue)
            {
                var localTime = onlineTime.Value.ToLocalTime();
                return DateToString(localTime.Date);
            }

            return Today(returnYoungest: true);
        }


        /// <summary>
        /// The fixed-width yyyyMMdd format makes the ordinal string comparisons in IsGreater and
        /// IsEqual follow chronological order.
        /// </summary>
        private static string DateToString(DateTime dateTime) => dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        private static DateTime StringToDateTime(string dateTimeStr) => DateTime.ParseExact(dateTimeStr, "yyyyMMdd", CultureInfo.InvariantCulture);



        private LicenseInformation(LicenseInfoFile file)
        {
            info = file;

            // Having no readable copy means having no license: RemainingDays of -1 makes IsValid
            // false until a file is imported.
            if (info == null)
                info = new LicenseInfoFile { RemainingDays = -1, Revision = 1, ConsumedDay = null };
            // Stored files may lack these dictionaries, and ImportLicenseFile and
            // CreditProjectUsage write into them without null checks.
            if (info.LicenseDates == null)
                info.LicenseDates = new System.Collections.Generic.Dictionary<string, string>();
            if (info.ConsumedDaysPerProject == null)
                info.ConsumedDaysPerProject = new System.Collections.Generic.Dictionary<string, int>();
        }

        public bool TryGetConsumedDaysForProject(string projectId, out int consumedDays)
        {
            consumedDays = 0;
            if (info.ConsumedDaysPerProject == null)
                return false;
            return info.ConsumedDaysPerProject.TryGetValue(projectId, out consumedDays);
        }



        public void CheckAndSaveOnDemand()
        {
            // delay further checks if the app just started
            if (STARTUP_TIMER.Elapsed < VALIDATION_DELAY)
                return;

            // else check it ...
            var today = Today(false) ;

            // date didnt shift, dont care ?
            if (info.ConsumedDay != null && IsEqual(today, info.ConsumedDay))
                return;

            // license should be invalid
            if (info.RemainingDays < 0)
                return;

            // expiry edge-case
            if (info.RemainingDays == 0)
            {
                // With zero days left, a new date expires the license instead of booking a day.
                // Example: at 1 remaining, one date books the last day and leaves 0, and the next
                // date sets -1.
                info.ConsumedDay = null;
                info.ConsumedProjectsToday = null;
                info.RemainingDays = -1;
            }
            else
            {
                // The fresh set clears the previous date's project credits, so each project can be
                // credited once again on the new day.
                info.ConsumedDay = today;
                info.RemainingDays--;
                info.ConsumedDays++;
                info.ConsumedProjectsToday = new System.Collections.Generic.HashSet<string>();
            }

            // Raising Revision before saving makes this copy outrank any older copy at the next
            // load.
            info.Revision++;
            SaveToOperatingSystem();
        }

        public void RegisterProjectUsage(string projectId)
        {
            // Usage only counts on a date that CheckAndSaveOnDemand has already booked. Before the
            // startup delay, or after expiry, ConsumedDay is not today and nothing is credited.
            if (projectId == null || info.ConsumedDay == null || !IsEqual(info.ConsumedDay, Today(false)))
                return;

            if (info.ConsumedProjectsToday != null && info.ConsumedProjectsToday.Contains(projectId))
                return;

            CreditProjectUsage(projectId);
            info.Revision++;
            SaveToOperatingSystem();
        }

        private void CreditProjectUsage(string projectId)
        {
            if (projectId == null)
                return;

            if (info.ConsumedProjectsToday == null)
                info.ConsumedProjectsToday = new System.Collections.Generic.HashSet<string>();

            // Add returns false for a project already credited today, so a repeated call adds no
            // second day.
            if (!info.ConsumedProjectsToday.Add(projectId))
                return;

            // A project with no entry yields 0, so its first credit stores 1.
            info.ConsumedDaysPerProject.TryGetValue(projectId, out var previous);
            info.ConsumedDaysPerProject[projectId] = previous + 1;
        }

        public bool CanBeImported(SignedLicense file, out string errorMessage)
        {
            if (info.LicenseDates != null && info.LicenseDates.ContainsKey(file.Signatur))
            {
                errorMessage = "Diese Lizenz wurde bereits verwendet.";
                return false;
            }

            if (file.ExpiresAt.HasValue)
            {
                // The expiry check prefers the online date. Because IsGreater is strict, a file
                // can still be imported on its expiry date and fails only from the following day
                // on.
                var today = GetExpiryReferenceDate();
                var expiryDate = DateToString(file.ExpiresAt.Value);
                if (IsGreater(today, expiryDate))
                {
                    errorMessage = $"Das Ablaufdatum ({file.ExpiresAt.Value.ToShortDateString()}) der Lizenzdatei ist überschritten und kann nicht mehr verwendet werden.";
                    return false;
                }
            }

            // The letters are checked with else-if, so when "E" is present any "V" or "L" checks
            // are skipped.
            if (file.IstErstlizenz)
            {
                if (info.Licensee != null)
                {
                    errorMessage = "Diese Lizenzdatei ist als Erstlizenz markiert, es ist aber bereits eine Lizenz installiert.";
                    return false;
                }
            }
            else if (file.HasAbgleich)
            {
                if (info.Licensee == null)
                {
                    errorMessage = "Diese Lizenzdatei erwartet eine bereits vorhandene Vorlizenz, es wurde aber keine gefunden.";
                    return false;
                }
                if (file.AbgleichVolumen)
                {
                    // A null Vorvolumen never equals the stored total, so a file that asks for a
                    // volume match without giving Vorvolumen is rejected.
                    if (file.Vorvolumen != info.TotalAcquiredVolume)
                    {
                        errorMessage = $"Das bisher erworbene Volumen stimmt nicht überein (erwartet: {file.Vorvolumen}, vorhanden: {info.TotalAcquiredVolume}).";
                        return false;
                    }
                }
                if (file.AbgleichLizenznehmer)
                {
                    if (!string.Equals(file.Lizenznehmer?.Trim(), info.Licensee?.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        errorMessage = $"Der Lizenznehmer stimmt nicht überein (erwartet: '{file.Lizenznehmer}', vorhanden: '{info.Licensee}').";
                        return false;
                    }
                }
            }

            errorMessage = null;
            return true;
        }

        public void ImportLicenseFile(SignedLicense file)
        {
            if (!CanBeImported(file, out var errorMessage))
                throw new Exception(errorMessage);

            // This save runs before any change and confirms that every location can be written; if
            // it fails, the license state is left untouched.
            if (!SaveToOperatingSystem(requireToSaveAll: true))
                throw new Exception("Die Lizenz kann nicht importiert werden, da die Lizenzinformationen nicht vollständig gespeichert werden konnten.");

            // An expired balance restarts at the file's Volumen instead of adding to -1. Example:
            // with Volumen 30 the result is 30, not 29.
            if (info.RemainingDays < 0)
            {
                info.ConsumedDay = null;
                info.ConsumedProjectsToday = null;
                info.RemainingDays = file.Volumen;
            }
            else
            {
                info.RemainingDays += file.Volumen;
            }
            info.LastImportedDate = Today(returnYoungest: false);
            info.LastIssuedDate = DateToString(file.IssuedAt);
            info.LastVolume = file.Volumen;
            info.TotalAcquiredVolume += file.Volumen;
            info.Licensee = file.Lizenznehmer;
            // Recording the signature blocks reuse of the file; the stored date is what
            // SaveToOperatingSystem sorts by when it trims old entries.
            info.LicenseDates[file.Signatur] = Today(returnYoungest: true);
            info.Revision++;

            if (!SaveToOperatingSystem())
            {
                // revert
                info.RemainingDays -= file.Volumen;
                info.TotalAcquiredVolume -= file.Volumen;
                throw new Exception("Die Lizenz kann nicht richtig importiert werden: die Lizenzinformationen konnten nicht gespeichert werden.");
            }

            // Books today at once if the startup delay has passed, which also covers a reactivated
            // license whose ConsumedDay was just cleared.
            CheckAndSaveOnDemand();
        }

        private static bool IsGreater(string date1, string date2) => String.CompareOrdinal(date1, date2) > 0;
        private static bool IsEqual(string date1, string date2) => String.CompareOrdinal(date1, date2) == 0;

        /// <summary>
        /// saves and returns false if any location was not save to
        /// </summary>
        private bool SaveToOperatingSystem(bool requireToSaveAll = false)
        {
            // An ordinal sort on the yyyyMMdd values puts the earliest dates first, so Take(10)
            // selects the oldest signatures.
            if (info.LicenseDates != null && info.LicenseDates.Count > 128)
            {
                // remove 10 oldest licenses from the cache (not too many, to avoid interaction effects: returns are guided by the youngest dates)
                var licenses = info.LicenseDates.ToArray();
                Array.Sort(licenses, (a, b) => string.Compare(a.Value, b.Value, StringComparison.Ordinal));
                foreach (var l in licenses.Take(10))
                    info.LicenseDates.Remove(l.Key);
            }

            var json = JsonConvert.SerializeObject(info);
            // Uses DPAPI with machine scope, so a copy can be decrypted by any user on the same
            // machine but not on another machine.
            var encryptedByteArray = ProtectedData.Protect(new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(json), Entropy, DataProtectionScope.LocalMachine);

            bool anyLocationSaved = false;

            var locations = GetLocations();
            foreach (var location in locations)
            {
                var filePath = location.Path;
                try
                {
                    // Every location receives the same bytes. Without requireToSaveAll, a failing
                    // location is only logged and the next one is tried.
                    File.WriteAllBytes(filePath, encryptedByteArray);
                    anyLocationSaved = true;

                    // sometimes we need to reset the file date, in order to avoid "last modified" tampering
                    if (location.CreationTimeReference != null)
                    {
                        try
                        {
                            // Failures while copying timestamps are swallowed; the write itself
                            // has already counted as saved.
                            File.SetCreationTimeUtc(filePath, File.GetCreationTimeUtc(location.CreationTimeReference));
                            File.SetLastAccessTimeUtc(filePath, File.GetLastAccessTimeUtc(location.CreationTimeReference));
                            File.SetLastWriteTimeUtc(filePath, File.GetLastWriteTimeUtc(location.CreationTimeReference));
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    if (requireToSaveAll)
                        return false;

                    App.LOG.Warn("Unable to properly persist license information.");
                }
            }

            return anyLocationSaved;
        }

        /// <summary>
        /// A missing, unreadable, undecryptable or malformed file returns null, which
        /// LoadFromOperatingSystem treats as a location that needs rewriting.
        /// </summary>
        private static LicenseInfoFile TryLoadFile(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            try
            {
                var encryptedByteArray = File.ReadAllBytes(filePath);
                var arrayByteArray = ProtectedData.Unprotect(encryptedByteArray, Entropy, DataProtectionScope.LocalMachine);
                var json = Encoding.UTF8.GetString(arrayByteArray);
                return JsonConvert.DeserializeObject<LicenseInfoFile>(json);
            }
            catch
            {
                App.LOG.Warn("Unable to properly load license information.");
                // not fatal really
                return null;
            }
        }

        internal void SimulateDayAdvance()
        {
            // Moves ConsumedDay two days back, so the next CheckAndSaveOnDemand after the startup
            // delay sees a new date and books a day.
            info.ConsumedDay = DateToString(DateTime.Now.Date.AddDays(-2));
        }
    }
}
