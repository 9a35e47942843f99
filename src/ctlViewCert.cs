/*
 * Runs the view cert command with the given id as its argument as soon as the object is
 * constructed.
 */
namespace zalbenix
{
    public class ctlViewCert : zalbenix.ovpnctl
    {

        public ctlViewCert(string id)
        {
            ProcessCmd = "view cert";
            ProcessCmdArgs = id ;
            Run();
        }
      
    }
}
