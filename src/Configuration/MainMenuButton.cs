namespace RALRAREX.Application.Configuration
{
    public class MainMenuButton
    {
        public string Name { get; }
        public string Tooltip { get; }
        public string ActiveImage { get; }
        public string InactiveImage { get; }
    }
}
