using System.Reflection;

namespace RALRAREX.Application.Utils
{
    /// <summary>
    /// Version and copyright texts, read from the assembly's attributes.
    /// </summary>
    static class ProgramVersionHelper
    {
        private static readonly Assembly ASSEMBLY = typeof(ProgramVersionHelper).Assembly;

        /// <summary>
        /// Major and minor only, "3.1"; VERSION adds the build, "3.1.4". Both come from the
        /// assembly version.
        /// </summary>
        public static readonly string SHORT_VERSION = "Version " + ASSEMBLY.GetName().Version.ToString(2);
        public static readonly string VERSION = "Version " + ASSEMBLY.GetName().Version.ToString(3);
        public static readonly string COPYRIGHT = ASSEMBLY.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";
    }
}
