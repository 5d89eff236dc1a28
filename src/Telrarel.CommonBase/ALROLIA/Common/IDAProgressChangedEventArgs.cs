/*
 * Event data for a progress change, with nothing beyond EventArgs.
 */
using System;
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public class IDAProgressChangedEventArgs : EventArgs
    { }
}
