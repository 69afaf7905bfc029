/*
 * STAND-IN for the ad plug-in's event arguments (see CrossMTAdmob.cs).
 */
using System;

namespace MarcTron.Plugin.Extra
{
    public class MTEventArgs : EventArgs
    {
    }
}
