/*
 * Orders regex matches by start index only, so matches that start at the same position compare
 * equal whatever their length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CaldeVia
{
    public class MatchComparer : IComparer<Match>
    {
        public Int32 Compare(Match x, Match y)
        {
            if (x.Index < y.Index)
                return -1;
            if (x.Index == y.Index)
                return 0;
            return 1;
        }
    }
}
