/*
 * Platform hooks for closing the app, reading its version, and getting the device IP address.
 */
using System;

namespace RendaVel.Services
{
    public interface IAppService
    {
        void Close();
        string Version { get; }
    }
    public interface IIPAddressManager
    {
        string GetIPAddress ();
    }
}
