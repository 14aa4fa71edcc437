/*
 * Platform hook that returns the device's current culture for localization.
 */
using System.Globalization;

namespace RendaVel.Services
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
