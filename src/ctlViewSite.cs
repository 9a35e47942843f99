/*
 * Runs a view site command on construction, with id quoted, its quotes removed and null treated as
 * empty.
 */
using System;

namespace zalbenix
{
    public class ctlViewSite : zalbenix.ovpnctl
    {

        public ctlViewSite(string id)
        {
            ProcessCmd = "view site \"" + (id ?? "").Replace("\"", "") +"\"" ;
        
            Run();
        }

    }
}
