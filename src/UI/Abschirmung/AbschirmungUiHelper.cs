/*
 * Connects shielding settings with the user interface: a dialog to edit them, a one-line summary,
 * and the factor a shielding applies to a nuclide. The model keeps thickness in meters, the dialog
 * and summary use millimeters, and the RPSF lookup uses centimeters, so each method converts at
 * its boundary. A null IAbschirmung stands for no shielding throughout.
 */
using System;
using RALRAREX.Application.Model;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.UI.Abschirmung
{
    static class AbschirmungUiHelper
    {
        public static bool OpenAbschirmungFenster(IAbschirmung abschirmung, Action<Material, double> setAbschirmung, Action resetAbschirmung)
        {
            AbschirmungWindow window = new AbschirmungWindow();

            // Use the position's shield if it exists. Otherwise use the default first shield
            AbschirmungViewModel vm = new AbschirmungViewModel();
            if (abschirmung != null)
            {
                vm.HasAbschirmung = true;
                vm.Material = abschirmung.Material;
                vm.Dicke = abschirmung.Dicke * 1000; // In model shield thickness is in meters
            }
            else
            {
                vm.HasAbschirmung = false;
                // Without a shielding, the dialog starts with the first managed material and
                // thickness 0, so the material list must not be empty.
                vm.Material = App.MATERIAL_MANAGER.Materials[0];
                vm.Dicke = 0;
            }

            window.DataContext = vm;
            bool? result = window.ShowDialog();
            // Only an explicit true from ShowDialog applies changes. On cancel, neither callback
            // runs and false is returned.
            if (result != null && result == true)
            {
                if (vm.HasAbschirmung)
                {
                    setAbschirmung(vm.Material, vm.Dicke / 1000);
                }
                else
                {
                    resetAbschirmung();
                }
                return true;
            }
            return false;
        }

        public static string GetAbschirmungInfoString(IAbschirmung abschirmung)
        {
            string abschirmungString = "keine";
            if (abschirmung != null)
            {
                // Take thickness in meters
                abschirmungString = $"{abschirmung.Dicke * 1000:0.#}mm {abschirmung.Material.Name}";
            }
            return abschirmungString;
        }

        public static double GetAbschirmungFn(this IAbschirmung abschirmung, Nuklid nuklid)
        {
            double fn = 1;
            if (abschirmung != null)
            {
                var nuklidRpsfs = abschirmung.Material.RPSFs.GetNuklidRPSFs(nuklid.Name, null);
                // Thickness is in meters, RPSF is normed to cm
                double rpsf = nuklidRpsfs.GetRPSF(abschirmung.Dicke * 100);
                fn = 1.0 / rpsf;
            }
            return fn;
        }
    }

    class AbschirmungViewModel
    {
        public bool HasAbschirmung { get; set; }
        public Material Material { get; set; }
        public double Dicke { get; set; }
    }
}
