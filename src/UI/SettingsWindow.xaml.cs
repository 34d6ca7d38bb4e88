/*
 * Edits the program settings in a dialog: Initialize copies a ProgramSettings object into color
 * pickers, radio buttons and a list of threshold rows built in code, and GetSettings writes the
 * edited values back into a given settings object. GetSettings reads only the controls, so it
 * reflects the settings only after Initialize has filled them. Threshold rows are rebuilt from
 * scratch whenever one is added or removed, after reading their current values out of the
 * controls. OkClick validates the thresholds before closing with a true DialogResult, and the
 * remaining handlers open the log folder and linked files in Explorer.
 */
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Settings;
using RALRAREX.Application.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace RALRAREX.Application.UI
{
    /// <summary>
    /// Interaktionslogik für SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            this.InitializeComponent();
            // The text box shows the user directory, the same folder the open-logs button passes
            // to Explorer.
            this.ctrlTextBoxLogFolder.Text = App.USER_DIR;
        }

        public void Initialize(ProgramSettings settings)
        {
            // Controls bound in XAML see the settings object, while the pickers and radio buttons
            // below are filled by hand and copied back only in GetSettings.
            this.DataContext = settings;

            this.ctrlColorAufpunkte.SelectedColor = settings.ColorAufpunkt.ToWindowsColor();
            this.ctrlColorAufpunkteHighlight.SelectedColor = settings.ColorAufpunktHighlight.ToWindowsColor();
            this.ctrlColorQuellen.SelectedColor = settings.ColorQuelle.ToWindowsColor();
            this.ctrlColorQuellenHighlight.SelectedColor = settings.ColorQuelleHighlight.ToWindowsColor();
            this.ctrlColorBauteile.SelectedColor = settings.ColorBauteil.ToWindowsColor();
            this.ctrlColorBauteileHighlight.SelectedColor = settings.ColorBauteilHighlight.ToWindowsColor();
            // GetSettings reads only the line-highlight button, so the color-highlight button is
            // checked when line highlighting is off.
            if (settings.BauteilLineHighlighting)
                this.ctrlRadioBauteileLineHighlight.IsChecked = true;
            else
                this.ctrlRadioBauteileColorHighlight.IsChecked = true;
            this.ctrlColorUnterBauteile.SelectedColor = settings.ColorUnterBauteil.ToWindowsColor();
            this.ctrlColorUnterBauteileHighlight.SelectedColor = settings.ColorUnterBauteilHighlight.ToWindowsColor();
            if (settings.UnterBauteilLineHighlighting)
                this.ctrlRadioUnterBauteileLineHighlight.IsChecked = true;
            else
                this.ctrlRadioUnterBauteileColorHighlight.IsChecked = true;

            this.InitializeGrenzwertfarben(settings.DosisleistungsColors);
        }

        public void GetSettings(ProgramSettings result)
        {
            // Convert returns its second argument when a picker has no color, so an empty picker
            // leaves the existing value unchanged.
            result.ColorAufpunkt = Convert(ctrlColorAufpunkte.SelectedColor, result.ColorAufpunkt);
            result.ColorAufpunktHighlight = Convert(ctrlColorAufpunkteHighlight.SelectedColor, result.ColorAufpunktHighlight);
            result.ColorQuelle = Convert(ctrlColorQuellen.SelectedColor, result.ColorQuelle);
            result.ColorQuelleHighlight = Convert(ctrlColorQuellenHighlight.SelectedColor, result.ColorQuelleHighlight);
            result.ColorBauteil = Convert(ctrlColorBauteile.SelectedColor, result.ColorBauteil);
            result.ColorBauteilHighlight = Convert(ctrlColorBauteileHighlight.SelectedColor, result.ColorBauteilHighlight);
            // A null IsChecked counts as line highlighting.
            result.BauteilLineHighlighting = ctrlRadioBauteileLineHighlight.IsChecked ?? true;

            result.ColorUnterBauteil = Convert(ctrlColorUnterBauteile.SelectedColor, result.ColorUnterBauteil);
            result.ColorUnterBauteilHighlight = Convert(ctrlColorUnterBauteileHighlight.SelectedColor, result.ColorUnterBauteilHighlight);
            result.UnterBauteilLineHighlighting = ctrlRadioUnterBauteileLineHighlight.IsChecked ?? true;

            // Invalid threshold input makes TryGetGrenzwertfarben return null; the old threshold
            // colors are then kept and the error text is discarded.
            result.DosisleistungsColors = TryGetGrenzwertfarben(out string _)
                ?? result.DosisleistungsColors;
        }

        /// <summary>
        /// Reads every threshold row back as text and color. Positions 2 and 4 match the child
        /// order built in InitializeGrenzwertControls, where an empty Grid takes the add button's
        /// place so these positions do not shift. The extra capacity leaves room for the row
        /// AddGrenzwert inserts.
        /// </summary>
        private List<KeyValuePair<string, Color?>> GetGrenzwertControlData()
        {
            var result = new List<KeyValuePair<string, Color?>>(ctrlGrenzwerteStackPanel.Children.Count + 1);
            foreach (StackPanel panel in this.ctrlGrenzwerteStackPanel.Children)
            {
                result.Add(new KeyValuePair<string, Color?>(((TextBox)panel.Children[2]).Text,
                           ((PropertyTools.Wpf.ColorPicker)panel.Children[4]).SelectedColor));
            }

            return result;
        }

        /// <summary>
        /// Rebuilds all threshold rows from text and color pairs. Each row reads '&lt; value'
        /// except the last, which reads '&gt;=' and shows the value of the row before it through a
        /// binding to that row's text box. For keys 10, 50, 50 the rows show '&lt; 10', '&lt; 50'
        /// and '&gt;= 50'; the last row's own key is ignored.
        /// </summary>
        private void InitializeGrenzwertControls(IList<KeyValuePair<string, Color?>> colors)
        {
            this.ctrlGrenzwerteStackPanel.Children.Clear();
            TextBox lastTextBox = null;
            for (int i = 0; i < colors.Count; i++)
            {
                var container = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5, 0, 5, 0) };

                var textBox = new TextBox
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 60,
                    TextAlignment = TextAlignment.Center,
                };
                string label = "< ";
                var text = colors[i].Key;
                if (i == colors.Count - 1)
                {
                    label = ">=";
                    text = colors[i - 1].Key;
                    textBox.IsReadOnly = true;
                    textBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("Text") { Source = lastTextBox });
                }
                textBox.Text = text;

                // The copy gives each click handler its own row number; the for variable itself is
                // shared by all iterations.
                int clearI = i;
                // Rows get an add button only while there are fewer than 11, which caps the list
                // at 11 rows.
                if (colors.Count < 11)
                {
                    var addButton = new Button
                    {
                        Height = 20,
                        Width = 20,
                        Margin = new Thickness(10, 0, 10, 0),
                        Content = "+",
                    };
                    addButton.Click += (_, __) => AddGrenzwert(clearI);
                    container.Children.Add(addButton);
                }
                else
                    container.Children.Add(new Grid());

                container.Children.Add(new Label()
                {
                    Width = 30,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Content = label
                });
                container.Children.Add(textBox);
                container.Children.Add(new Label
                {
                    Width = 50,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    Content = "µSv/h"
                });
                container.Children.Add(new PropertyTools.Wpf.ColorPicker
                {
                    Tag = i,
                    Width = 50,
                    VerticalAlignment = VerticalAlignment.Center,
                    SelectedColor = colors[i].Value
                });

                // Remove buttons appear only with more than two rows, so the list cannot shrink
                // below two.
                if (colors.Count > 2)
                {
                    var removeButton = new Button
                    {
                        Height = 20,
                        Width = 20,
                        Margin = new Thickness(10, 0, 10, 0),
                        Content = "-",
                    };
                    removeButton.Click += (_, __) => RemoveGrenzwert(clearI);
                    container.Children.Add(removeButton);
                }

                this.ctrlGrenzwerteStackPanel.Children.Add(container);
                // Remembered so that the next row, if it is the last, can bind to this text box.
                lastTextBox = textBox;
            }
        }

        private void InitializeGrenzwertfarben(KeyValuePair<double, Model.Primitives.Color>[] colors)
        {
            // Thresholds are formatted with at most three decimals in the application culture, so
            // 0.12345 shows as 0.123, written with that culture's decimal separator.
            InitializeGrenzwertControls(Array.ConvertAll(colors, c => new KeyValuePair<string, Color?>(c.Key.ToString("0.###", App.CULTURE), c.Value.ToWindowsColor())));
        }

        private void AddGrenzwert(int i)
        {
            // Duplicates row i in place; inserting at 1 in rows 10, 50, 50 gives 10, 50, 50, 50,
            // and the user then edits the copy.
            var grenzwertData = GetGrenzwertControlData();
            grenzwertData.Insert(i, new KeyValuePair<string, Color?>(grenzwertData[i].Key, grenzwertData[i].Value));
            InitializeGrenzwertControls(grenzwertData);
        }

        private void RemoveGrenzwert(int i)
        {
            var grenzwertData = GetGrenzwertControlData();
            // Removing a row shifts later rows up, and the rebuild links the new last row to its
            // new predecessor.
            grenzwertData.RemoveAt(i);
            InitializeGrenzwertControls(grenzwertData);
        }

        /// <summary>
        /// Parses every row, including the mirrored last one, in the application culture. On the
        /// first unparsable text or missing color it sets an error message and returns null;
        /// otherwise it returns the pairs in row order.
        /// </summary>
        private KeyValuePair<double, Model.Primitives.Color>[] TryGetGrenzwertfarben(out string error)
        {
            var grenzwertData = GetGrenzwertControlData();
            error = null;
            var colors = new KeyValuePair<double, Model.Primitives.Color>[grenzwertData.Count];

            int count = 0;
            foreach (var kvp in grenzwertData)
            {
                var strText = kvp.Key;
                if (!double.TryParse(strText, NumberStyles.Float, App.CULTURE, out double value))
                {
                    error = "'" + strText + "' is kein gültiger Wert.";
                    return null;
                }
                var optWindowsColor = kvp.Value;
                if (!optWindowsColor.HasValue)
                {
                    error = "Farbe für Grenzwert '" + strText + "' ist nicht eingestellt.";
                    return null;
                }

                colors[count] = new KeyValuePair<double, Model.Primitives.Color>(value, Convert(optWindowsColor, default(Model.Primitives.Color)));
                count++;
            }

            error = null;
            return colors;
        }

        /// <summary>
        /// Scales each 0–255 byte channel to the range 0–1, so a channel of 255 becomes 1.0 and 51
        /// becomes 0.2.
        /// </summary>
        private static Model.Primitives.Color Convert(Color? optWindowsColor, Model.Primitives.Color defaultColor)
        {
            if (!optWindowsColor.HasValue) return defaultColor;

            var windowsColor = optWindowsColor.Value;
            return new Model.Primitives.Color(
                windowsColor.R / 255.0f,
                windowsColor.G / 255.0f,
                windowsColor.B / 255.0f,
                windowsColor.A / 255.0f);
        }

        private void ctrlButtonOpenLogs_Click(object sender, RoutedEventArgs e)
        {
            // The quotes keep a folder path containing spaces as a single Explorer argument.
            Process.Start("explorer.exe", "\"" + App.USER_DIR + "\"");
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Invalid thresholds keep the dialog open with an error message instead of returning a
            // result.
            if (TryGetGrenzwertfarben(out string error) == null)
            {
                InfoBox.Show("Fehler", "Grenzwerteinstellungen nicht korrekt", error, null, this, false);
                return;
            }
            DialogResult = true;
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ResetDosisleistungsColors_Click(object sender, RoutedEventArgs e)
        {
            // Prefers the threshold colors from the default application configuration when it has
            // any, otherwise the built-in defaults.
            if (App.DEFAULT_APPLICATION_CONFIG.Content.GrenzwertColors != null && App.DEFAULT_APPLICATION_CONFIG.Content.GrenzwertColors.Length > 0)
                InitializeGrenzwertfarben(ProgramSettings.ConvertDosisleistungsColors(App.DEFAULT_APPLICATION_CONFIG.Content.GrenzwertColors));
            else
                InitializeGrenzwertfarben(ProgramSettings.GetDefaultDosisleistungsColors());
        }

        private void FileLink_Clicked(object sender, RoutedEventArgs e)
        {
            string fileName = ((UIElemente.LinkLabel)sender).Text;
            // For a file that does not exist, Explorer opens its folder instead; any failure is
            // only logged.
            if (!File.Exists(fileName))
            {
                try
                {
                    Process.Start("explorer.exe", Path.GetDirectoryName(fileName));
                }
                catch (Exception ex)
                {
                    App.LOG.Error(ex.ToString());
                }
                return;
            }

            try
            {
                // Starts the file directly; if that throws, the error is logged and Explorer is
                // started with the file selected.
                Process.Start(fileName);
            }
            catch (Exception ex)
            {
                App.LOG.Error(ex.ToString());
                try
                {
                    Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
                }
                catch (Exception exex)
                {
                    App.LOG.Error(exex.ToString());
                }
            }
        }

        private void FileLink_Loaded(object sender, RoutedEventArgs e)
        {
            var link = (UIElemente.LinkLabel)sender;
            var path = link.Text;
            // Trimming the trailing separator makes GetDirectoryName return the parent of the
            // application folder, so a base of ...\App\bin\ gives ...\App. Link texts not already
            // under it are treated as relative to it.
            var baseDir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
            if (!path.StartsWith(baseDir))
                link.Text = Path.Combine(baseDir, path);
        }

        private void CtrlAppConfigLocation_Loaded(object sender, RoutedEventArgs e)
        {
            var link = (UIElemente.LinkLabel)sender;
            // The link shows the path of the application settings file in the system data folder.
            link.Text = Path.Combine(App.SYSDATA_DIR, "app.ralrarex4dsettings");
        }
    }
}
