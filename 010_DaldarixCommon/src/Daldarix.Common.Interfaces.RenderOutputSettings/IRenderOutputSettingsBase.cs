using System;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// What render output settings and each of their sub-settings offer: a deep Clone, detaching
    /// handlers, and the comparison the user interface uses.
    /// </summary>
    public interface IRenderOutputSettingsBase : ICloneable, IHookableObject
    {
        /// <summary>
        /// True when the other object holds the same user-visible values; another settings type
        /// compares unequal.
        /// </summary>
        bool Compare(IRenderOutputSettingsBase settingObject);
    }
}
