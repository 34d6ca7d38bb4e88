/*
 * Describes one main-menu button by name, tooltip, and the image strings for its active and
 * inactive states.
 */
namespace RALRAREX.Application.Configuration
{
    public class MainMenuButton
    {
        public string Name { get; set; }
        public string Tooltip { get; set; }
        public string ActiveImage { get; set; }
        public string InactiveImage { get; set; }
    }
}
