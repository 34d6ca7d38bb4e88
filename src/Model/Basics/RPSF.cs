using System;

namespace RALRAREX.Application.Model.Basics
{
    /// <summary>
    /// The RPSF table of one nuclide in one material: the factor of the dose rate that passes
    /// (1 at 0 cm, falling) per thickness in cm. Between rows the factor is interpolated
    /// log-linearly; beyond the last row it stays at the last value.
    /// </summary>
    public class RPSF : IRPSFResolver
    {
        public double[] mDicke;
        public double[] mRPSF;

        public RPSF(double[] dicke, double[] rpsf)
        {
            mDicke = dicke;
            mRPSF = rpsf;
        }

        public double GetRPSF(double dickeCm)
        {
            if (dickeCm <= mDicke[0])
            {
                return mRPSF[0];
            }
            for (int i = 1; i < mDicke.Length; i++)
            {
                if (dickeCm <= mDicke[i])
                {
                    return Interpoliere(mRPSF[i - 1], mRPSF[i], (dickeCm - mDicke[i - 1]) / (mDicke[i] - mDicke[i - 1]));
                }
            }
            return mRPSF[mRPSF.Length - 1];
        }

        /// <summary>
        /// Inverse of GetRPSF: the thickness at which the factor has fallen to rpsf; null when the
        /// factor is smaller than the table reaches.
        /// </summary>
        public double? TryGetDicke(double rpsf)
        {
            if (rpsf >= mRPSF[0])
            {
                return mDicke[0];
            }
            for (int i = 1; i < mRPSF.Length; i++)
            {
                if (rpsf >= mRPSF[i])
                {
                    double t = mRPSF[i - 1] > 0 && mRPSF[i] > 0
                        ? Math.Log(rpsf / mRPSF[i - 1]) / Math.Log(mRPSF[i] / mRPSF[i - 1])
                        : (rpsf - mRPSF[i - 1]) / (mRPSF[i] - mRPSF[i - 1]);
                    return mDicke[i - 1] + t * (mDicke[i] - mDicke[i - 1]);
                }
            }
            return null;
        }

        private static double Interpoliere(double a, double b, double t)
        {
            if (a > 0 && b > 0)
            {
                return a * Math.Pow(b / a, t);
            }
            return a + t * (b - a);
        }
    }
}
