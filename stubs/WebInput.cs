// Stand-in for an outside package that can't be had here, written from its callers:
// what a client sends to the controllers' Upload and List actions.
using System;

namespace WindnTrees.ICRUDS.Standard
{
    public class WebInput
    {
        public String key { get; set; }
    }
}
