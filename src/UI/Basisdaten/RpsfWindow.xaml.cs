/*
 * Shows a read-only window of RPSF tables: a grid with one column per nuklid and one row per
 * tabulated thickness, plus figures for a chosen material, nuklid and test thickness. When the
 * window first becomes visible it adds the nuklid columns and creates the nested view model, and
 * each project loaded later replaces that view model. The view model reads the material and nuklid
 * managers and fills the grid rows from the material's tables, or from those of its
 * density-reference material. It recomputes RPSF and FN whenever material, nuklid or test
 * thickness change, raising PropertyChanged for each value it updates. Clicking a link opens a
 * data file kept under the parent of the application directory.
 */
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Modifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace RALRAREX.Application.UI.Basisdaten
{
    /// <summary>
    /// Interaction logic for RpsfWindow.xaml
    /// </summary>
    public partial class RpsfWindow : WindowBase
    {
        /// <summary>
        /// Columns are built and the view model created only on the first time the window becomes
        /// visible, so columns are not added twice; after that each loaded project gets a new view
        /// model.
        /// </summary>
        private bool mInitialized = false;

        public override void ProjectModified(IModificationSequence modifications)
        {

        }
        public override void ProjectItemSelectionChanged(object[] newSelection)
        {

        }
        protected override void InternalLoadProject(Model.Project.Project project)
        {
            // Before the first visibility there are no columns yet, so no view model is made here;
            // the visibility handler creates it.
            if (mInitialized)
            {
                // A fresh view model starts again with the first material, the first nuklid and
                // test thickness 0.
                DataContext = new ViewModel();
            }
        }
        protected override void InternalUnloadProject(Model.Project.Project project)
        {

        }

        public RpsfWindow()
            : base("RPSF-Daten")
        {
            InitializeComponent();

            IsVisibleChanged += RpsfWindow_IsVisibleChanged;
        }
        private void RpsfWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && !mInitialized)
            {
                // Column i binds to Data[i] of an RpsfRow, so the columns follow the order of
                // Nuklide and must match the index that UpdateMaterial fills.
                for (int i = 0; i < App.NUKLID_MANAGER.Nuklide.Length; i++)
                {
                    ctrlRpsfData.Columns.Add(new DataGridTextColumn()
                    {
                        Header = App.NUKLID_MANAGER.Nuklide[i].Name,
                        Binding = new System.Windows.Data.Binding("Data[" + i + "]"),
                        Width = 75,
                        IsReadOnly = true,
                        CanUserReorder = false,
                        CanUserSort = false,
                        CanUserResize = false
                    });
                }

                DataContext = new ViewModel();
                mInitialized = true;
            }
        }

        private void FileLink_Clicked(object sender, RoutedEventArgs e)
        {
            var fileName = ((UIElemente.LinkLabel)sender).Text;
            // Trimming the trailing separator makes GetDirectoryName return the parent of the
            // application directory rather than the directory itself; the link text is taken as a
            // file name inside sysdata/basisdaten there.
            var filePath = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/')), "sysdata", "basisdaten", fileName);
            try
            {
                Process.Start(filePath);
            }
            catch (Exception exc)
            {
                // Any failure to start, such as a missing file, is only logged and the window
                // carries on.
                App.LOG.Error(exc.ToString());
            }
        }


        class ViewModel : INotifyPropertyChanged
        {
            private Material mMaterial;
            private Nuklid mNuklid;


            public ViewModel()
            {
                // Requires at least one material and one nuklid in the managers.
                mMaterial = App.MATERIAL_MANAGER.Materials[0];
                mNuklid = App.NUKLID_MANAGER.Nuklide[0];

                UpdateMaterial();
                UpdateNuklid();

                UpdateRPSF();
            }


            public Material Material
            {
                get { return mMaterial; }
                // Changing the material rebuilds the whole grid before RPSF is recomputed.
                set { mMaterial = value; UpdateMaterial(); UpdateRPSF(); }
            }
            public Nuklid Nuklid
            {
                get { return mNuklid; }
                set { mNuklid = value; UpdateNuklid(); UpdateRPSF(); }
            }
            private double mMaterialDicke;
            public double TestDicke
            {
                get { return mMaterialDicke; }
                set { mMaterialDicke = value; UpdateRPSF(); }
            }

            /// <summary>
            /// The plain properties below raise no notification themselves; only the Update methods
            /// call Notify after setting them, so values set from elsewhere won't refresh bindings.
            /// </summary>
            public double H10 { get; set; }

            public string HWZ { get; set; }

            public double Dichte { get; set; }
            public bool HasDichteKorrektur { get; set; }
            public string DichteKorrekturBasisMaterial { get; set; }
            public string DichteKorrekturBasisMaterialDichte { get; set; }
            public string DichteKorrekturFaktor { get; set; }

            public string RPSF_File { get; set; }

            public double RPSF { get; set; }

            public double FN { get; set; }

            public RpsfRow[] Data { get; set; }


            private void UpdateNuklid()
            {
                H10 = mNuklid.Aequivalentdosisleistungskonstante;
                // Example: HWZh 240 shows "10 d", HWZh 1.5 shows the HWZmin value with "min.", and
                // HWZh 50 shows "50 h".
                if (mNuklid.HWZh >= 100)
                {
                    HWZ = (mNuklid.HWZh / 24).ToString("0.##") + " d";
                }
                else if (mNuklid.HWZh < 2)
                {
                    HWZ = mNuklid.HWZmin.ToString("0.##") + " min.";
                }
                else
                {
                    HWZ = mNuklid.HWZh.ToString("0.##") + " h";
                }

                Notify(nameof(H10));
                Notify(nameof(HWZ));
            }
            private void UpdateMaterial()
            {
                Dichte = mMaterial.Dichte;

                // A material with a reference material name takes its grid tables from that
                // reference, and the factor is the ratio of the densities, e.g. 2.0 over 2.5 g/cm³
                // gives "0.8".
                HasDichteKorrektur = mMaterial.RefMaterialName != null;

                var rpsfResolver = mMaterial.RPSFs;

                if (HasDichteKorrektur)
                {
                    var refMaterial = App.MATERIAL_MANAGER.GetMaterial(mMaterial.RefMaterialName);
                    DichteKorrekturBasisMaterial = refMaterial.Name;
                    DichteKorrekturBasisMaterialDichte = refMaterial.Dichte.ToString("0.0#") + " g/cm³";
                    DichteKorrekturFaktor = (mMaterial.Dichte / refMaterial.Dichte).ToString("0.###");

                    rpsfResolver = refMaterial.RPSFs;
                }
                else
                {
                    DichteKorrekturBasisMaterial = null;
                    DichteKorrekturBasisMaterialDichte = null;
                    DichteKorrekturFaktor = null;
                }

                RPSF_File = Path.GetFileName(rpsfResolver.FilePath);

                RpsfRow[] rows = null;

                // Rows are created from the first nuklid that has a table, using its thickness
                // list; cells of nuklids skipped before it stay null, and if no nuklid has a table
                // Data stays null.
                for (int i = 0; i < App.NUKLID_MANAGER.Nuklide.Length; ++i)
                {
                    var nuklid = App.NUKLID_MANAGER.Nuklide[i];

                    RPSF rpsf = null;
                    try
                    {
                        // A nuklid without a table throws KeyNotFoundException, which leaves rpsf
                        // null and its column empty.
                        rpsf = (RPSF)rpsfResolver.GetNuklidRPSFs(nuklid.Name);
                    }
                    catch (KeyNotFoundException)
                    { }

                    if (rows == null && rpsf == null)
                    {
                        continue;
                    }
                    if (rows == null)
                    {
                        // Later tables fill these rows by index j, so each must have no more
                        // entries than this first thickness list.
                        rows = new RpsfRow[rpsf.mDicke.Length];
                        for (int j = 0; j < rpsf.mDicke.Length; j++)
                        {
                            // Each row holds its thickness as text, e.g. 0.5 becomes "0.500", and
                            // one empty cell per nuklid.
                            rows[j] = new RpsfRow(rpsf.mDicke[j].ToString("0.000"), new string[App.NUKLID_MANAGER.Nuklide.Length]);
                        }
                    }
                    if (rpsf != null)
                    {
                        for (int j = 0; j < rpsf.mRPSF.Length; j++)
                        {
                            // E3 gives scientific notation with three decimals, e.g. 0.01234
                            // becomes "1.234E-002".
                            rows[j].Data[i] = rpsf.mRPSF[j].ToString("E3");
                        }
                    }
                }

                Data = rows;

                Notify(nameof(Data));
                Notify(nameof(HasDichteKorrektur));
                Notify(nameof(DichteKorrekturBasisMaterial));
                Notify(nameof(DichteKorrekturBasisMaterialDichte));
                Notify(nameof(DichteKorrekturFaktor));
                Notify(nameof(Dichte));
                Notify(nameof(RPSF_File));
            }

            /// <summary>
            /// A zero or negative test thickness gives RPSF 1 and FN 1, a nuklid without a table no
            /// value (NaN). This uses the material's own tables, not those of a reference material.
            /// </summary>
            private void UpdateRPSF()
            {
                if (TestDicke > 0)
                {
                    try
                    {
                        RPSF = mMaterial.RPSFs.GetNuklidRPSFs(mNuklid.Name).GetRPSF(TestDicke);
                    }
                    catch (KeyNotFoundException)
                    {
                        RPSF = double.NaN;
                    }
                }
                else
                {
                    RPSF = 1;
                }
                // FN is the reciprocal, e.g. RPSF 0.25 gives FN 4; a NaN RPSF leaves FN NaN.
                FN = 1.0 / RPSF;

                Notify(nameof(RPSF));
                Notify(nameof(FN));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void Notify(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// One grid row: the formatted thickness and one formatted RPSF per nuklid, indexed like
        /// the grid columns; a null cell means that nuklid has no table.
        /// </summary>
        internal class RpsfRow
        {
            public RpsfRow(string dicke, string[] data)
            {
                Dicke = dicke;
                Data = data;
            }

            public string Dicke { get; }
            public string[] Data { get; }
        }
    }
}
