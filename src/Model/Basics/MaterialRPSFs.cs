using System.Collections.Generic;

namespace RALRAREX.Application.Model.Basics
{
    /// <summary>
    /// The RPSF tables a material uses: its own, or those of its reference material. A thickness
    /// d at density dichte counts as d * dichte / RPSFDichte in the tables.
    /// </summary>
    internal class MaterialRPSFs : IMaterialRPSFResolver
    {
        private readonly Material mOwner;
        private readonly Dictionary<string, RPSF> mTabellen;

        public MaterialRPSFs(Material owner, string material, string filePath, double rpsfDichte, Dictionary<string, RPSF> tabellen)
        {
            mOwner = owner;
            Material = material;
            FilePath = filePath;
            RPSFDichte = rpsfDichte;
            mTabellen = tabellen;
        }

        public string Material { get; }

        public string FilePath { get; }

        public double RPSFDichte { get; }

        /// <summary>
        /// dichte null means the owning material's density. At the tables' own density the table
        /// itself is returned (RpsfWindow casts it to RPSF).
        /// </summary>
        public IRPSFResolver GetNuklidRPSFs(string nuklidName, double? dichte)
        {
            if (!mTabellen.TryGetValue(nuklidName, out RPSF rpsf))
            {
                throw new KeyNotFoundException($"Keine RPSF-Daten für Nuklid '{nuklidName}' in Datei '{FilePath}'.");
            }
            double faktor = (dichte ?? mOwner.Dichte) / RPSFDichte;
            if (faktor == 1)
            {
                return rpsf;
            }
            return new SkaliertesRPSF(rpsf, faktor);
        }

        private class SkaliertesRPSF : IRPSFResolver
        {
            private readonly RPSF mRPSF;
            private readonly double mFaktor;

            public SkaliertesRPSF(RPSF rpsf, double faktor)
            {
                mRPSF = rpsf;
                mFaktor = faktor;
            }

            public double GetRPSF(double dickeCm)
            {
                return mRPSF.GetRPSF(dickeCm * mFaktor);
            }

            public double? TryGetDicke(double rpsf)
            {
                return mRPSF.TryGetDicke(rpsf) / mFaktor;
            }
        }
    }
}
