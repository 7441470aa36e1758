using System;

namespace TorlaRio.FSPro.TargetManagerOutline
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// WithMembers is 1 | 2 = 3.
        /// </summary>
        Itself = 1,

        Members = 2,

        WithMembers = Itself | Members
    }
}
