namespace RALRAREX.Application.Model.Modifications
{
    public class AdaptiveModeChanged : ModificationBase
    {
        public AdaptiveModeChanged(bool adaptive)
        {
            Adaptive = adaptive;
        }

        public bool Adaptive { get; }
    }
}
