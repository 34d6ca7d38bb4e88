/*
 * Displays the license state loaded from the operating system and lets the user stage a license
 * file, either dropped on the window or picked in a file dialog. A staged file is parsed and
 * checked with CanBeImported, then held in mImportLicense until the user applies or cancels the
 * import. UpdateUi redraws every field from the loaded license, the staged license and an optional
 * error message. Validate is called separately and sets the application rights from the license's
 * validity.
 */
using System;
using RALRAREX.Application.License;
using RALRAREX.Application.Utils;

namespace RALRAREX.Application.UI
{
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaktionslogik für LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow : Window
    {
        #region Members

        private bool mInitialized;
        private SignedLicense mImportLicense; //our temporary license, that gets shwon but is only imported, when the user issues an import command

        #endregion

        /// <summary>
        /// This property can only be assigned in the constructor. It stays null when loading
        /// throws, and UpdateUi covers that case with null-conditional reads.
        /// </summary>
        internal LicenseInformation LicenseInformation { get; }

        public LicenseWindow()
        {
            InitializeComponent();
            mInitialized = true;
            ctrlTextVersion.Text = ProgramVersionHelper.VERSION;
            ctrlTextCopyright.Text = ProgramVersionHelper.COPYRIGHT;

            try
            {
                LicenseInformation = LicenseInformation.LoadFromOperatingSystem();
                UpdateUi(null);
            }
            catch (Exception e)
            {
                UpdateUi(e.Message);
            }
        }

        public string LicensedUser
        {
            get
            {
                // The user field is filled only when the license is valid, so any other state
                // yields the placeholder text.
                if (!string.IsNullOrEmpty(ctrlLicensedUser.Text))
                {
                    return ctrlLicensedUser.Text;
                }

                return "TESTVERSION";
            }
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example/");
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void LicenseFile_OnDrop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of paths, and only the first dropped file is used. When
            // there is no file data, the cast yields null and the method returns.
            var data = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (data == null || data.Length == 0)
            {
                return;
            }

            TryLoadLicenseFile(data[0]);
        }

        private void TryLoadLicenseFile(string file)
        {
            if (!System.IO.File.Exists(file))
            {
                UpdateUi("Die Datei '" + file + "' wurde nicht gefunden.");
                return;
            }

            try
            {
                // Any exception from reading or parsing the file ends in the catch below, which
                // drops the staged license and shows the file name with the error.
                var licenseString = System.IO.File.ReadAllText(file, System.Text.Encoding.UTF8);
                mImportLicense = new SignedLicense(licenseString);

                string message;
                if (LicenseInformation.CanBeImported(mImportLicense, out message))
                {
                    UpdateUi(null);
                }
                else
                {
                    // A rejected license is discarded, so the panels switch back to the file
                    // picker while the rejection message is shown.
                    mImportLicense = null;
                    UpdateUi(message);
                }
            }
            catch (Exception ex)
            {
                mImportLicense = null;
                UpdateUi("Fehler mit Lizenzdatei '" + file + "': " + ex.Message);
            }
        }


        public void Validate()
        {
            //Jetzt und nicht früher, da wenn die Datei keine Lizenzdatei ist, eine Exception kommt.
            LicenseInformation.CheckAndSaveOnDemand();

            //wenn LicenseInformation nicht gültig ist, haben wir nur behördenrechte
            App.RIGHTS.SetRights(LicenseInformation.IsValid ? Rights.EDITOR : Rights.BEHOERDE);

        }

        /// <summary>
        /// Sets the UI fields correctly
        /// </summary>
        /// <param name="errorMessage">possible error</param>
        private void UpdateUi(string errorMessage)
        {
            // Only one panel is shown at a time: the file picker when nothing is staged, otherwise
            // the staged license's details. The picker is Hidden rather than Collapsed, so it
            // keeps its layout space.
            if (mImportLicense == null)
            {
                ctrlImportFindFile.Visibility = Visibility.Visible;
                ctrlImportShowDetails.Visibility = Visibility.Collapsed;
            }
            else
            {
                ctrlImportFindFile.Visibility = Visibility.Hidden;
                ctrlImportShowDetails.Visibility = Visibility.Visible;
                ctrlImportIssuedAt.Text = "Ausgestellt am: " + mImportLicense.IssuedAt.ToShortDateString();
                ctrlImportLicensedTo.Text = "Lizenznehmer: " + (mImportLicense.Lizenznehmer ?? "-");
                ctrlImportVolume.Text = "Lizenzdauer: " + mImportLicense.Volumen;
            }

            // There are three cases. With no licensee, the test-version label reads "Testversion".
            // With a licensee but an invalid license, the licensee's name goes into that label and
            // the user field is cleared. With a valid license, the licensee fills the user field,
            // which is what LicensedUser returns.
            if (LicenseInformation?.LicensedTo == null)
            {
                ctrlLicensedTo.Visibility = Visibility.Hidden;
                ctrlLicensedUser.Text = "";
                ctrlTestVersion.Visibility = Visibility.Visible;
                ctrlTestVersion.Text = "Testversion";
            }
            else if (!LicenseInformation.IsValid)
            {
                ctrlLicensedTo.Visibility = Visibility.Hidden;
                ctrlLicensedUser.Text = "";
                ctrlTestVersion.Visibility = Visibility.Visible;
                ctrlTestVersion.Text = LicenseInformation.LicensedTo;
            }
            else
            {
                ctrlLicensedTo.Visibility = Visibility.Visible;
                ctrlTestVersion.Visibility = Visibility.Hidden;
                ctrlLicensedUser.Text = LicenseInformation.LicensedTo;
            }

            // When LicenseInformation is null, the whole ?. chain yields null, so "-" is shown
            // instead of a number.
            ctrlRemaining.Text = LicenseInformation?.RemainingDays.ToString() ?? "-";

            // The booking status appears only for a valid license; otherwise the field is blank.
            ctrlTodayStatus.Text = LicenseInformation != null && LicenseInformation.IsValid
                              ? LicenseInformation.IsTodayBooked
                                  ? "Heute wurde bereits ein Nutzungstag verbucht."
                                  : "Heute wurde noch kein Nutzungstag verbucht."
                              : "";
            ctrlUsed.Text = LicenseInformation?.ConsumedDays.ToString() ?? "-";
            ctrlLastVolume.Text = LicenseInformation?.LastVolume?.ToString() ?? "-";
            ctrlLastImportDate.Text = LicenseInformation?.LastImportedDate ?? "-";
            ctrlLastIssuedDate.Text = LicenseInformation?.LastIssuedAt ?? "-";
            // A null message clears any earlier error text.
            ctrlInvalidLicenseText.Text = errorMessage ?? "";
        }

        private void OnApplyImport(object sender, RoutedEventArgs e)
        {
            if (mImportLicense == null)
            {
                return;
            }

            try
            {
                LicenseInformation.ImportLicenseFile(mImportLicense);
                // The staged license is dropped only after a successful import. If the import
                // throws, it stays staged so the user can retry or cancel.
                mImportLicense = null;
                UpdateUi(null);
            }
            catch (Exception ex)
            {
                UpdateUi(ex.Message);
            }
          
        }

        private void OnCancelImport(object sender, RoutedEventArgs e)
        {
            mImportLicense = null;
            UpdateUi(null);
        }

        private void OnSearchLicenseFile(object sender, RoutedEventArgs e)
        {
            var fileDialog = new Microsoft.Win32.OpenFileDialog();
            // ShowDialog returns bool?, and a null result is treated like a cancel.
            if (fileDialog.ShowDialog() ?? false)
            {
                TryLoadLicenseFile(fileDialog.FileName);
            }
        }
    }
}
