/*
 * Declares a public class with only an empty parameterless constructor.
 */
namespace PelleNia {
    using System.Runtime.CompilerServices;
    
    public class WinSystemInfo {

        public WinSystemInfo() {
        }
    }
}
