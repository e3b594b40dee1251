/*
 * Rating-prompt state: when the user was last asked, a running count, an opt-out flag and extra
 * string properties.
 */
using System;
using System.Collections.Generic;

namespace BELBEVIO
{
    public class RateInfo
    {
        public DateTime LastAsked { get; set; }
        public int CurrentCount { get; set; }
        public bool NeverAskAgain { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
