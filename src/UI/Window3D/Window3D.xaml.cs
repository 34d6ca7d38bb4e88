/*
 * Hosts a 3D view of the project inside a WPF window, with the rendering going into a WinForms
 * panel. The constructor builds the renderer with three coordinate axes, then the controller that
 * colours and highlights the scene. Project loading, selection, modifications and settings changes
 * are forwarded to the controller or to the Sichtbereich combo box and the Verteilung info panel.
 * Sichtbereich edits go through Project.Modify and are completed with Finish. Layout state (camera
 * mode, legend, opacity) is saved and restored, and the separate legend window is shown or hidden
 * to follow visibility and a toggle button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls.Primitives;
using RALRAREX.Application.Model.Modifications;
using RALRAREX.Application.Model.Project;
using RALRAREX.Application.UI.ViewModel;
using Mogre;
using WinPanel = System.Windows.Forms.Panel;

namespace RALRAREX.Application.UI.Window3D
{
    /// <summary>
    /// Interaction logic for Window3D.xaml
    /// </summary>
    public partial class Window3D : WindowBase, IUnloadable
    {
        /// <summary>
        /// The renderer draws into this panel, which is hosted in ctrlFormsHost.
        /// </summary>
        private readonly WinPanel mPanel;
        private readonly Renderer mRenderer;
        private readonly Window3DController mController;
        private readonly IEditable mSichtbereicheEditable;

        /// <summary>
        /// Set while UpdateSichtbereiche rebuilds the combo box, so the resulting SelectionChanged
        /// events are not written back to the project.
        /// </summary>
        private bool mSuppressSichtbereicheComboBoxEvents = false;
        private LegendeWindow mLegendeWindow;
        /// <summary>
        /// The last applied layout. It serves as the fallback for legend orientation and position
        /// until the legend window exists.
        /// </summary>
        private Windows3DCustomLayout mCustomLayout;
        private DetailsWindowManager<Verteilungen.VerteilungenListeWindow> mVerteilungListeWindowManager;

        public Window3D()
            : base("3D Ansicht")
        {
            InitializeComponent();

            mSichtbereicheEditable = new Editable(null, r => r.EditBauteile);
            mVerteilungListeWindowManager = new DetailsWindowManager<Verteilungen.VerteilungenListeWindow>(ctrlButtonVerteilungenliste, this);

            // The panel must be created and hosted before the renderer, which takes it as its
            // target.
            ctrlFormsHost.Child = mPanel = new WinPanel();

            mRenderer = new Renderer(mPanel, App.USER_DIR);
            mRenderer.Add(CoordinateAxis.Create(new Vector3(0, 0, 0), new Vector3(10, 10, 10), CoordinateAxis.AxisType.x, mRenderer), null);
            mRenderer.Add(CoordinateAxis.Create(new Vector3(0, 0, 0), new Vector3(10, 10, 10), CoordinateAxis.AxisType.y, mRenderer), null);
            mRenderer.Add(CoordinateAxis.Create(new Vector3(0, 0, 0), new Vector3(10, 10, 10), CoordinateAxis.AxisType.z, mRenderer), null);
            // Architect view starts checked, so the camera starts orthographic.
            ctrlButtonArchitektenAnsicht.IsChecked = true;
            mRenderer.CameraOrthographic(ctrlButtonArchitektenAnsicht.IsChecked.Value);
            mRenderer.ResetCamera();

            mController = new Window3DController(mRenderer);
            UpdateTransparencySettings(true, true);

            Loaded += Window3D_Loaded;
            Activated += Window3D_Activated;
            IsVisibleChanged += Window3D_IsVisibleChanged;
        }

        private void UpdateTransparencySettings(bool updateVerteilungen = true, bool updateBauteile = true)
        {
            // Returns early if called before the constructor has created the controller.
            if (mController == null) { return; }

            // A checked box gives opacity 0, and an unchecked or null box gives 1.
            mController.VerteilungOpacity = ctrlCbVerteilungenTransparent.IsChecked.GetValueOrDefault() ? 0 : 1;
            mController.BauteilOpacity = ctrlOpacityBauteile.Value;

            mController.UpdateColorsAndHighlighting(null, updateVerteilungen, updateBauteile);
        }

        private void Window3D_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateLegendeWindow();
        }

        private void Window3D_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            UpdateLegendeWindow();
        }

        private void Window3D_Activated(object sender, EventArgs e)
        {
            // With the next input message, also trigger a rendering cycle.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                mRenderer.TriggerRedraw();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// The controller gets the project first, then the combo box and info panel are refreshed
        /// from it.
        /// </summary>
        protected override void InternalLoadProject(Project project)
        {
            mController.SetProject(project);

            UpdateSichtbereiche(project);
            UpdateVerteilungMetaInfo();
        }

        protected override void InternalUnloadProject(Project project)
        {
            mController.SetProject(null);
            ctrlVerteilungInfo.Visibility = System.Windows.Visibility.Hidden;
            ctrlComboSichtbereiche.Items.Clear();
        }

        public override Type GetCustomLayoutType()
        {
            return typeof(Windows3DCustomLayout);
        }

        public override void ApplyCustomLayout(object customLayout)
        {
            mCustomLayout = (Windows3DCustomLayout)customLayout;

            if (mCustomLayout != null)
            {
                // Missing layout values default to transparent Verteilungen and a Bauteile opacity
                // of 0.1.
                ctrlCbVerteilungenTransparent.IsChecked = mCustomLayout.VerteilungTransparent ?? true;
                ctrlOpacityBauteile.Value = mCustomLayout.BauteileDeckkraft ?? 0.1;
                UpdateTransparencySettings();

                ctrlButtonArchitektenAnsicht.IsChecked = mCustomLayout.ArchitektenAnsicht;
                // Setting IsChecked in code does not raise Click, so the handler is called
                // directly to apply the camera mode.
                ctrlButtonArchitektenAnsicht_Click(ctrlButtonArchitektenAnsicht, null);

                ctrlButtonLegende.IsChecked = mCustomLayout.Legende;
                UpdateLegendeWindow();

                mVerteilungListeWindowManager.ApplyLayout(mCustomLayout);
            }
        }

        public override object CaptureCustomLayout()
        {
            var customLayout = new Windows3DCustomLayout();

            customLayout.ArchitektenAnsicht = ctrlButtonArchitektenAnsicht.IsChecked.GetValueOrDefault();
            customLayout.Legende = ctrlButtonLegende.IsChecked.GetValueOrDefault();
            customLayout.VerteilungTransparent = ctrlCbVerteilungenTransparent.IsChecked;
            customLayout.BauteileDeckkraft = ctrlOpacityBauteile.Value;

            mVerteilungListeWindowManager.CaptureLayout(customLayout);

            // If the legend window was never created, the previous layout's values are kept, so a
            // saved position survives. If there are none, the defaults are horizontal and -1,
            // which UpdateLegendeWindow treats as centring on the owner.
            if (mLegendeWindow != null)
            {
                customLayout.LegendeHorizontal = mLegendeWindow.LegendeOrientation == System.Windows.Controls.Orientation.Horizontal;
                customLayout.LegendePositionsX = (int)mLegendeWindow.Left;
                customLayout.LegendePositionsY = (int)mLegendeWindow.Top;
            }
            else
            {
                customLayout.LegendeHorizontal = mCustomLayout?.LegendeHorizontal ?? true;
                customLayout.LegendePositionsX = mCustomLayout?.LegendePositionsX ?? -1;
                customLayout.LegendePositionsY = mCustomLayout?.LegendePositionsY ?? -1;
            }

            return customLayout;
        }

        public override void ProjectItemSelectionChanged(object[] newSelection)
        {
            mController.UpdateSelection(newSelection);
        }

        public override void ProjectModified(IModificationSequence modifications)
        {
            // The combo box is rebuilt whenever Sichtbereiche are added or removed, renamed, or a
            // different one is selected.
            if (modifications.HasType<SichtbereichAddedRemoved>() || modifications.HasType<SichtbereichNameChanged>() || modifications.HasType<SichtbereichSelectionChanged>())
            {
                UpdateSichtbereiche(Project);
            }

            if (modifications.HasType<VerteilungChanged>())
            {
                UpdateVerteilungMetaInfo();
            }
        }

        private void UpdateVerteilungMetaInfo()
        {
            // Only show for singular visible Verteilungen
            Model.Views.IVerteilung singleVerteilung = null;
            // The first visible Verteilung is kept, and a second one clears it and stops the loop.
            // So 0 visible gives null, 1 gives that one, and 2 or more give null.
            foreach (var v in Project.Verteilungen)
            {
                if (v.Visible)
                {
                    if (singleVerteilung == null)
                    {
                        singleVerteilung = v;
                    }
                    else
                    {
                        singleVerteilung = null;
                        break;
                    }
                }
            }

            if (singleVerteilung == null)
            {
                ctrlVerteilungInfo.Visibility = System.Windows.Visibility.Hidden;
                return;
            }

            ctrlVerteilungInfo.Visibility = System.Windows.Visibility.Visible;
            ctrlVerteilungName.Text = "\"" + singleVerteilung.Name + "\"";
            // The name is drawn in orange-red whenever the status is anything other than Valid.
            ctrlVerteilungName.Foreground = singleVerteilung.Status != Model.Views.VerteilungStatus.Valid ? System.Windows.Media.Brushes.OrangeRed : System.Windows.Media.Brushes.Black;
            // Example: Aufloesung 0.125, Raumkorrektur true and Zeit 8 gives "12.5cm; raumkorr.;
            // 8h". The decimal separator follows the current culture.
            ctrlVerteilungParameterInfo.Text = $"{singleVerteilung.Aufloesung * 100:0.#}cm; {(singleVerteilung.Raumkorrektur ? "raumkorr.; " : "")}{singleVerteilung.Zeit}h";
        }

        public override void ProgramSettingsChanged()
        {
            mController.ProgramSettingsChanged();
        }

        /// <summary>
        /// Item 0 is the "-" placeholder, so index stays 0 when no Sichtbereich is current.
        /// Otherwise index is read just before the matching name is added, which makes it that
        /// name's position.
        /// </summary>
        private void UpdateSichtbereiche(Project project)
        {
            mSuppressSichtbereicheComboBoxEvents = true;
            int index = 0;

            ctrlComboSichtbereiche.Items.Clear();
            ctrlComboSichtbereiche.Items.Add("-");
            foreach (var sichtbereich in project.Sichtbereiche)
            {
                if (project.CurrentSichtbereich == sichtbereich)
                {
                    index = ctrlComboSichtbereiche.Items.Count;
                }
                ctrlComboSichtbereiche.Items.Add(sichtbereich.Name);
            }
            // This would raise SelectionChanged, which the flag set above suppresses.
            ctrlComboSichtbereiche.SelectedIndex = index;

            mSuppressSichtbereicheComboBoxEvents = false;
        }

        private void ctrlButtonArchitektenAnsicht_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mRenderer.CameraOrthographic(ctrlButtonArchitektenAnsicht.IsChecked.Value);
        }

        public void Unload()
        {
            // Disposing the renderer is left to the controller, which also holds it.
            mController.DisposeRenderer();
        }

        private void ctrlComboSichtbereicheSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mSuppressSichtbereicheComboBoxEvents) { return; }

            // SelectedItem is null after the items are cleared. Choosing "-" matches no
            // Sichtbereich name, so FirstOrDefault gives null and the selection is cleared. With
            // duplicate names, the first match wins.
            var selection = (string)ctrlComboSichtbereiche.SelectedItem;
            if (selection == null)
            {
                Project.Modify.Sichtbereiche.SelectSichtbereich(null);
            }
            else
            {
                Project.Modify.Sichtbereiche.SelectSichtbereich(Project.Sichtbereiche.FirstOrDefault(s => Equals(s.Name, selection)));
            }
            Project.Modify.Finish();
        }

        private void ctrlButtonSichtbereichMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Fills in the menu headers the same way a right-click does, then opens the menu from
            // a left click.
            ctrlButtonSichtbereichMenu_ContextMenuOpening(sender, null);
            ctrlButtonSichtbereichMenu.ContextMenu.IsOpen = true;
        }

        private void ctrlSichtbereichContextMenu_Opened(object sender, System.Windows.RoutedEventArgs e)
        {
            // While the menu is open, clicks do not reach the button, so its click handler cannot
            // run again until the menu closes.
            ctrlButtonSichtbereichMenu.IsHitTestVisible = false;
        }

        private void ctrlSichtbereichContextMenu_Closed(object sender, System.Windows.RoutedEventArgs e)
        {
            ctrlButtonSichtbereichMenu.IsHitTestVisible = true;
        }

        private void ctrlButtonSichtbereichMenu_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Index 0 is the "-" placeholder, so only a real Sichtbereich gets the change, copy
            // and remove entries.
            if (ctrlComboSichtbereiche.SelectedIndex > 0)
            {
                var sichtbereichName = (string)ctrlComboSichtbereiche.SelectedItem;

                ctrlMenuSichtbereichAendern.Header = "Sichtbereich '" + sichtbereichName + "' ändern...";
                ctrlMenuSichtbereichAendern.Visibility = System.Windows.Visibility.Visible;

                ctrlMenuSichtbereichKopieren.Header = "Sichtbereich '" + sichtbereichName + "' kopieren...";
                ctrlMenuSichtbereichKopieren.Visibility = System.Windows.Visibility.Visible;

                ctrlMenuSichtbereichEntfernen.Header = "Sichtbereich '" + sichtbereichName + "' entfernen";
                ctrlMenuSichtbereichEntfernen.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ctrlMenuSichtbereichAendern.Visibility = System.Windows.Visibility.Collapsed;
                ctrlMenuSichtbereichKopieren.Visibility = System.Windows.Visibility.Collapsed;
                ctrlMenuSichtbereichEntfernen.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ctrlMenuSichtbereichAendern_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Project.CurrentSichtbereich != null)
            {
                var viewModel = new SichtbereichViewModel(Project.CurrentSichtbereich, mSichtbereicheEditable);
                var b = new SichtbereichWindow { DataContext = viewModel }.ShowDialog();
                // Commits only when the dialog returns true. Cancelling or closing leaves the
                // edits uncommitted.
                if (b.HasValue && b.Value) { viewModel.Commit(); }
            }
        }

        private void ctrlMenuSichtbereichKopieren_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Project.CurrentSichtbereich != null)
            {
                // The copy gets the current bounds and the name with " - Kopie" appended, and goes
                // through the same confirm-or-undo dialog.
                AddNewSichtbereich(Project.CurrentSichtbereich.Name + " - Kopie", Project.CurrentSichtbereich.Min, Project.CurrentSichtbereich.Max);
            }
        }

        private void ctrlMenuSichtbereichEntfernen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Project.CurrentSichtbereich != null)
            {
                var current = Project.CurrentSichtbereich;

                // The selection is cleared before removal, and both steps are completed together
                // by a single Finish.
                Project.Modify.Sichtbereiche.SelectSichtbereich(null);
                Project.Modify.Sichtbereiche.RemoveSichtbereich(current);

                Project.Modify.Finish();
            }
        }

        private void ctrlMenuSichtbereichHinzufuegen_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A new Sichtbereich starts as the box from (0,0,0) to (10,10,5).
            AddNewSichtbereich("Neuer Sichtbereich", new Model.Primitives.Vector(0, 0, 0), new Model.Primitives.Vector(10, 10, 5));
        }

        /// <summary>
        /// The Sichtbereich is added, selected and finished before the dialog opens, so the dialog
        /// edits an existing project item. If the dialog is not confirmed, a second modification
        /// sequence restores the previous selection and removes the new item.
        /// </summary>
        private void AddNewSichtbereich(string name, Model.Primitives.Vector min, Model.Primitives.Vector max)
        {
            var oldSichtbereich = Project.CurrentSichtbereich;

            var addedSichtbereich = Project.Modify.Sichtbereiche.AddSichtbereich(name, min, max);
            Project.Modify.Sichtbereiche.SelectSichtbereich(addedSichtbereich);
            Project.Modify.Finish();

            var apply = new SichtbereichWindow { DataContext = new SichtbereichViewModel(addedSichtbereich, mSichtbereicheEditable) }.ShowDialog();
            if (!(apply.HasValue && apply.Value))
            {
                Project.Modify.Sichtbereiche.SelectSichtbereich(oldSichtbereich);
                Project.Modify.Sichtbereiche.RemoveSichtbereich(addedSichtbereich);
                Project.Modify.Finish();
            }
        }

        private void ctrlButtonLegende_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateLegendeWindow();
        }

        private void UpdateLegendeWindow()
        {
            // Before Loaded, nothing happens. The Loaded handler calls this method again.
            if (!IsLoaded) { return; }

            // The legend shows only while this window is visible and the toggle is checked.
            // Otherwise it is hidden, not closed, so its position and orientation stay available
            // to CaptureCustomLayout.
            if (IsVisible && ctrlButtonLegende.IsChecked.GetValueOrDefault())
            {
                if (mLegendeWindow == null)
                {
                    mLegendeWindow = new LegendeWindow();
                    mLegendeWindow.Owner = this;

                    // Orientation and position come from the layout only when the window is first
                    // created. Later layouts do not move an existing legend window.
                    mLegendeWindow.LegendeOrientation = (mCustomLayout?.LegendeHorizontal ?? true) ? System.Windows.Controls.Orientation.Horizontal : System.Windows.Controls.Orientation.Vertical;

                    if (mCustomLayout != null && mCustomLayout.LegendePositionsX >= 0)
                    {
                        mLegendeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                        mLegendeWindow.Top = mCustomLayout.LegendePositionsY;
                        mLegendeWindow.Left = mCustomLayout.LegendePositionsX;
                    }
                    else
                    {
                        mLegendeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    }
                }

                mLegendeWindow.Show();
            }
            else
            {
                mLegendeWindow?.Hide();
            }
        }

        private void CtrlOpacityBauteile_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the Bauteile are recoloured, because only their opacity changed.
            UpdateTransparencySettings(false, true);
        }

        private void CtrlCbVerteilungenTransparent_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the Verteilungen are recoloured, because only their transparency setting
            // changed.
            UpdateTransparencySettings(true, false);
        }
    }
}
